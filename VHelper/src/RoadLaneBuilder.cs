/*
 * Converts street-map ways into simulation links and then joins those links with lane connectors.
 * BuildRoadLinks checks each way and calls BuildLinksForWay once for one-way roads, or twice for
 * two-way roads, once per direction. BuildLinksForWay works out lane count, lane widths and
 * lateral offset from the tags, shifts the projected polyline, and cuts it at nodes shared with
 * other ways. The two directions of a road are paired through each other's link ID, stored as the
 * sequence number. AssignLanesToConnectors must run afterwards: it looks up neighbours by the
 * first and last source IDs of each link and uses those pairings and the turn-lane arrays to
 * choose connector lanes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using VHelper;

internal static partial class RoadLaneBuilder
{
    /// <summary>
    /// Returns the trimmed, lower-cased tag value, or an empty string when the way has no tags or
    /// lacks the key; callers treat an empty result as an absent tag.
    /// </summary>
    internal static string GetTagValue(OsmSharp.Way way, string key)
    {
        return way.Tags != null && way.Tags.ContainsKey(key) ? way.Tags[key].Trim().ToLowerInvariant() : string.Empty;
    }

    /// <summary>
    /// Accepts only an invariant-culture integer from 1 to 32; an empty string, "0", "40" or "2.5"
    /// all give 0, which callers read as "not given".
    /// </summary>
    private static int ParseLaneCount(string csv)
    {
        int num = (int.TryParse(csv, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) && result > 0 && result <= 32) ? result : 0;
        return num;
    }

    /// <summary>
    /// Strips at most one of two suffixes; only the two-character one rescales, so "10" with it
    /// gives 3.048, while the one-character suffix is simply dropped. Any text that does not parse,
    /// or parses to NaN, infinity or zero or less, gives 0, which callers use as "no length".
    /// </summary>
    internal static double ParseLengthMeters(string text)
    {
        text = text.Trim();
        double num = 1.0;
        bool flag = text.EndsWith(RuntimeGuard.Lookup(1924532095));
        if (flag)
        {
            num = 0.3048;
            text = text.Substring(0, text.Length - 2).Trim();
        }
        else
        {
            bool flag2 = text.EndsWith(RuntimeGuard.Lookup(1924532087));
            if (flag2)
            {
                text = text.Substring(0, text.Length - 1).Trim();
            }
        }
        double num3;
        return ((double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out num3) && !double.IsNaN(num3) && !double.IsInfinity(num3) && num3 > 0.0) ? (num3 * num) : 0.0);
    }

    /// <summary>
    /// -1: reversed one-way, 0: both directions, 1: one-way, 2: not usable.
    /// </summary>
    private static int GetOneWayMode(OsmSharp.Way way)
    {
        int result;
        // The value lists are tried in order; an unmatched value, including an absent tag, falls
        // through to two other tags, and either one with its listed value makes the way one-way.
        // The first of these is the same road-class key that BuildLinksForWay reads.
        string value = GetTagValue(way, RuntimeGuard.Lookup(1924342436));

        if (value == RuntimeGuard.Lookup(1924470588) || value == RuntimeGuard.Lookup(1924342454))
            result = -1;
        else if (value == RuntimeGuard.Lookup(1924342443) || value == RuntimeGuard.Lookup(1924610369) || value == RuntimeGuard.Lookup(1924481005))
            result = 1;
        else if (value == RuntimeGuard.Lookup(1924553212) || value == RuntimeGuard.Lookup(1924554142) || value == RuntimeGuard.Lookup(1924480774))
            result = 0;
        else if (value == RuntimeGuard.Lookup(1924342429) || value == RuntimeGuard.Lookup(1924342412))
            result = 2;
        else
            result = (GetTagValue(way, RuntimeGuard.Lookup(1924329284)) == RuntimeGuard.Lookup(1924331085) || GetTagValue(way, RuntimeGuard.Lookup(1924342526)) == RuntimeGuard.Lookup(1924342511)) ? 1 : 0;

        return result;
    }

    /// <summary>
    /// Resolve the number of lanes for one direction of an OSM way.
    /// </summary>
    private static int GetLaneCount(OsmSharp.Way way, bool reversed, bool isOneWay)
    {
        // Picks the direction suffix for this side; the opposite suffix is used below to read the
        // other side's count.
        var phrase = reversed ? RuntimeGuard.Lookup(1924342479) : RuntimeGuard.Lookup(1924342494);

        // A count tagged for this direction always wins; for one-way roads the plain total comes
        // next.
        var tag = ParseLaneCount(GetTagValue(way, RuntimeGuard.Lookup(1924532508) + phrase));
        if (tag > 0) return tag;

        var total = ParseLaneCount(GetTagValue(way, RuntimeGuard.Lookup(1924532508)));
        if (isOneWay && total > 0) return total;

        // Counts the '|'-separated turn-lane entries; one-way roads also fall back to the plain
        // key, and lists with more than 32 entries are ignored.
        var turnLanes = GetTagValue(way, RuntimeGuard.Lookup(1924342335) + phrase);
        if (isOneWay && turnLanes == string.Empty)
            turnLanes = GetTagValue(way, RuntimeGuard.Lookup(1924342335));
        if (turnLanes != string.Empty && !(turnLanes.Split('|').Length > 32))
            return turnLanes.Split('|').Length;

        // Every one-way road with a positive total has already returned, so this branch always
        // yields 1.
        if (isOneWay)
            return Math.Max(1, total);

        var centreLanes = ParseLaneCount(GetTagValue(way, RuntimeGuard.Lookup(1924342318)));
        var otherLanes = ParseLaneCount(GetTagValue(way, RuntimeGuard.Lookup(1924532508) + (reversed ? RuntimeGuard.Lookup(1924342494) : RuntimeGuard.Lookup(1924342479))));

        // Two-way split, for example: total 5, centre 1, other side 2 gives 5 - 2 - 1 = 2; with no
        // other-side count, total 4 and centre 0 gives 4 / 2 = 2 (integer division). The result is
        // never below 1, so callers can divide by it.
        return Math.Max(1, otherLanes > 0 && total > otherLanes + centreLanes ? total - otherLanes - centreLanes : (total - centreLanes) / 2);
    }

    private static List<float> ComputeLaneWidths(OsmSharp.Way way, bool reversed, bool isOneWay, int count)
    {
        var phrase = reversed ? RuntimeGuard.Lookup(1924342479) : RuntimeGuard.Lookup(1924342494);

        // A width tagged for this direction is taken as it stands; otherwise the whole-road width
        // is used, and on two-way roads it is scaled by this side's share of all lanes. For
        // example, width 14 with 2 lanes here, 2 opposite and 0 centre lanes gives 14 × 2 / 4 = 7.
        var width = ParseLengthMeters(GetTagValue(way, RuntimeGuard.Lookup(1924480204) + phrase));
        if (width == 0)
        {
            width = ParseLengthMeters(GetTagValue(way, RuntimeGuard.Lookup(1924480204)));
            if (!isOneWay) width *= (double)count / (count + GetLaneCount(way, !reversed, false) + ParseLaneCount(GetTagValue(way, RuntimeGuard.Lookup(1924342318))));
        }
        var perLane = width / count;
        // Any per-lane width outside 2–5.5 m, including 0 when no width tag exists, falls back to
        // 3.5 m.
        if (perLane < 2 || perLane > 5.5) perLane = 3.5;

        var widths = GetTagValue(way, RuntimeGuard.Lookup(1924342276) + phrase);
        if (isOneWay && widths == string.Empty) widths = GetTagValue(way, RuntimeGuard.Lookup(1924342276));
        var widthsAsk = widths.Split('|');
        var widthsPerLane = Enumerable.Repeat((float)perLane, count).ToList();

        // Per-lane widths are used only when the entry count equals the lane count. Each valid
        // entry goes to the mirrored index, so the first tag entry lands last in the list; the
        // turn-lane array in BuildLinksForWay is reversed the same way.
        if (widthsAsk.Length == count)
            for (var i = 0; i < count; i++)
            {
                var value = ParseLengthMeters(widthsAsk[i]);
                if (value >= 2 && value <= 5.5)
                    widthsPerLane[count - i - 1] = (float)value;
            }

        return widthsPerLane;
    }

    /// <summary>
    /// Reads a "keyword:n" value. The result is the distance between the carriageway middle and a
    /// point in lane n, counted along the reversed width list. The first keyword adds half of lane
    /// n's width, the second adds all of it, and the third adds none of it. For example, widths
    /// [3,3,4] and "first:2" give 5 - (4 + 1.5) = -0.5. A malformed value, an out-of-range lane or
    /// an unknown keyword returns the fallback unchanged, so offsets can chain.
    /// </summary>
    private static double GetLateralOffset(string ask, List<float> widthsPerLane, double offsetPositionMeters)
    {
        var split = ask.Split(':');

        if (split.Length != 2)
            return offsetPositionMeters;

        var lane = ParseLaneCount(split[1]);

        if (lane == 0 || lane > widthsPerLane.Count)
            return offsetPositionMeters;

        var widthAbove = widthsPerLane.AsEnumerable().Reverse().ToArray();
        double offsetAbove = widthAbove.Take(lane - 1).Sum(x => (double)x);

        if (split[0] == RuntimeGuard.Lookup(1924342390))
            offsetAbove += widthAbove[lane - 1] / 2f;
        else if (split[0] == RuntimeGuard.Lookup(1924342374))
            offsetAbove += widthAbove[lane - 1];
        else if (split[0] != RuntimeGuard.Lookup(1924342359))
            return offsetPositionMeters;

        return (widthsPerLane.Sum(x => (double)x) / 2d) - offsetAbove;
    }

    internal static List<RoadLink> BuildRoadLinks(VISSIMNetwork net, List<OsmSharp.Way> ways, Dictionary<long, OsmSharp.Node> geometryNodes, Dictionary<string, string> linkBehaviorTypes, Dictionary<string, string> displayTypes, List<string> errorUI)
    {
        // Node IDs that appear more than once across all node lists become cut points, so links
        // end wherever ways meet. A node repeated inside a single way also counts.
        var sharedNodes = ways.Where(x => x.Nodes != null).SelectMany(x => x.Nodes).GroupBy(x => x).Where(x => x.Count() > 1).Select(x => x.Key).ToHashSet();
        var roadLinks = new List<RoadLink>();

        foreach (var w in ways)
        {
            var oneWayMode = GetOneWayMode(w);
            // Ways that are unusable, have fewer than two nodes, or have a node without
            // coordinates produce no links; they only add an error line giving their ID and the
            // reason.
            if (oneWayMode != 2 && w.Nodes != null && w.Nodes.Length >= 2 && !w.Nodes.Any(x => !geometryNodes.ContainsKey(x) || !geometryNodes[x].Latitude.HasValue || !geometryNodes[x].Longitude.HasValue))
            {
                // Reference points are created from the first node of the first usable way, and
                // only while the network still reports needing them.
                if (net.NeedsRefPoints)
                    net.CreateRefPoints(geometryNodes[w.Nodes[0]].Latitude ?? 0, geometryNodes[w.Nodes[0]].Longitude ?? 0);

                // The forward call reverses the node order for reversed one-way roads and treats
                // every mode except 0 as one-way.
                var linksForward = BuildLinksForWay(net, w, geometryNodes, sharedNodes, oneWayMode == -1, oneWayMode != 0, linkBehaviorTypes, displayTypes);
                roadLinks.AddRange(linksForward);

                // bidirectional ways also get the reverse links, paired with their forward counterparts
                if (oneWayMode == 0)
                {
                    var linksBackward = BuildLinksForWay(net, w, geometryNodes, sharedNodes, true, false, linkBehaviorTypes, displayTypes);
                    roadLinks.AddRange(linksBackward);

                    foreach (var f in linksForward)
                    {
                        // The counterpart is the backward link whose first and last source IDs are
                        // this link's last and first. Each link stores the other's ID, which
                        // AssignLanesToConnectors uses to skip turning back onto the same road.
                        // Links with no match stay unpaired.
                        var reverseLink = linksBackward.FirstOrDefault(x => x.Link.GetSourceIds().First() == f.Link.GetSourceIds().Last() && x.Link.GetSourceIds().Last() == f.Link.GetSourceIds().First());

                        if (reverseLink != null)
                        {
                            f.Link.SetSequenceNumber(reverseLink.Link.ID);
                            reverseLink.Link.SetSequenceNumber(f.Link.ID);
                        }
                    }
                }
            }
            else
                errorUI.Add(RuntimeGuard.Lookup(1924342341) + w.Id.ToString() + RuntimeGuard.Lookup(1924342346) + (oneWayMode == 2 ? RuntimeGuard.Lookup(1924342661) : RuntimeGuard.Lookup(1924342693)));
        }

        return roadLinks;
    }

    private static List<RoadLink> BuildLinksForWay(VISSIMNetwork net, OsmSharp.Way w, Dictionary<long, OsmSharp.Node> osmGeometryNodes, HashSet<long> sharedNodes, bool reversed, bool isOneWay, Dictionary<string, string> linkBehaviorTypes, Dictionary<string, string> displayTypes)
    {
        // For the reverse direction the node order is flipped, so everything below, including the
        // cuts, runs in travel order.
        var directionalNodes = (reversed ? w.Nodes.Reverse() : w.Nodes.AsEnumerable()).ToList();
        var allNodes = directionalNodes.Select(x => net.Frame.ToGeoPointScreen(osmGeometryNodes[x].Latitude ?? 0, osmGeometryNodes[x].Longitude ?? 0)).ToList();
        var count = GetLaneCount(w, reversed, isOneWay);
        var widthsPerLane = ComputeLaneWidths(w, reversed, isOneWay, count);
        var forwardBackward = reversed ? RuntimeGuard.Lookup(1924342479) : RuntimeGuard.Lookup(1924342494);
        // The direction suffix is appended to the offset key only on two-way roads.
        var offsetCentre = RuntimeGuard.Lookup(1924342724) + (isOneWay ? string.Empty : forwardBackward);

        // Default shift: 0 for one-way roads, so the polyline is not moved. Two-way roads move by
        // half their own width plus half the centre lanes at 3.5 m each. For example, 2 × 3.5 m
        // lanes and 1 centre lane give 3.5 + 1.75 = 5.25.
        var endPoint = isOneWay ? 0 : (widthsPerLane.Sum(x => (double)x) / 2 + ParseLaneCount(GetTagValue(w, RuntimeGuard.Lookup(1924342318))) * 3.5 / 2);
        // A general offset tag may replace the default; two further keys may then replace the
        // start and end offsets separately, and these are passed to OffsetPolyline as its start
        // and end values.
        var offsetUAtStart = GetLateralOffset(GetTagValue(w, offsetCentre), widthsPerLane, endPoint);
        var offsetRightAll = GetLateralOffset(GetTagValue(w, offsetCentre + RuntimeGuard.Lookup(1924342580)), widthsPerLane, offsetUAtStart);
        var offsetLeftAll = GetLateralOffset(GetTagValue(w, offsetCentre + RuntimeGuard.Lookup(1924342587)), widthsPerLane, offsetUAtStart);

        // For reversed one-way roads, other keys are read against the reversed width list with a
        // default of 0. The result is negated because OffsetPolyline shifts along a normal of the
        // travel direction, and reversing the nodes flips that normal.
        if (isOneWay && reversed)
        {
            offsetRightAll = -GetLateralOffset(GetTagValue(w, RuntimeGuard.Lookup(1924342572)), widthsPerLane.ToList().Reverse<float>().ToList(), GetLateralOffset(GetTagValue(w, RuntimeGuard.Lookup(1924342724)), widthsPerLane.ToList().Reverse<float>().ToList(), 0));
            offsetLeftAll = -GetLateralOffset(GetTagValue(w, RuntimeGuard.Lookup(1924342552)), widthsPerLane.ToList().Reverse<float>().ToList(), GetLateralOffset(GetTagValue(w, RuntimeGuard.Lookup(1924342724)), widthsPerLane.ToList().Reverse<float>().ToList(), 0));
        }

        // The whole way is shifted once before cutting, so consecutive pieces meet at the same
        // offset point.
        var locations = OffsetPolyline(allNodes, offsetRightAll, offsetLeftAll);

        var highway = GetTagValue(w, RuntimeGuard.Lookup(1924329284));
        var tags = GetTagValue(w, RuntimeGuard.Lookup(1924342335) + forwardBackward);
        if (isOneWay && tags == string.Empty) tags = GetTagValue(w, RuntimeGuard.Lookup(1924342335));
        // Turn-lane entries are reversed to match the width order. A list whose length differs
        // from the lane count is dropped, so later code can index it by lane number minus one.
        var tagsAll = tags == string.Empty ? null : tags.Split('|').Reverse().ToArray();
        if (tagsAll != null && tagsAll.Length != count) tagsAll = null;

        var geometries = new List<RoadLink>();
        var start = 0;

        // Cuts happen at every shared node and at the last node. For example, nodes A, B, C, D
        // with only C shared give the pieces A–C and C–D.
        for (var osmNodeEndID = 1; osmNodeEndID < directionalNodes.Count; osmNodeEndID++)
        {
            if (osmNodeEndID != directionalNodes.Count - 1 && !sharedNodes.Contains(directionalNodes[osmNodeEndID]))
                continue;

            // The piece includes both cut nodes, so neighbouring pieces share their end point.
            var geometryShape = locations.Skip(start).Take(osmNodeEndID - start + 1).ToList();

            // Points within 1 mm of their predecessor are removed, walking backwards so that
            // removals do not shift indices still to be visited.
            for (var i = geometryShape.Count - 1; i > 0; i--)
            {
                if ((geometryShape[i] - geometryShape[i - 1]).Length < 0.001)
                    geometryShape.RemoveAt(i);
            }

            // A piece that collapses to one point creates no link, but start still advances past
            // it.
            if (geometryShape.Count >= 2)
            {
                var geometry = new LinkGeometry()
                {
                    ID = net.GetNextLinkID(),
                    Level = RuntimeGuard.Lookup(1924610369),
                    NumofLanes = count,
                };
                // The name joins two tag values, passes the result through
                // AppUtilities.RemoveMatches, and appends the way ID.
                geometry.Name = AppUtilities.RemoveMatches((w.Tags.ContainsKey(RuntimeGuard.Lookup(1924553860)) ? w.Tags[RuntimeGuard.Lookup(1924553860)] : string.Empty) + RuntimeGuard.Lookup(1924540373) + (w.Tags.ContainsKey(RuntimeGuard.Lookup(1924329290)) ? w.Tags[RuntimeGuard.Lookup(1924329290)] : string.Empty)) + RuntimeGuard.Lookup(1924342646) + w.Id.ToString();
                // Records the piece's node IDs on the link; pairing and connector assignment
                // compare the first and last source IDs against node IDs.
                geometry.SetSourceIds(directionalNodes.Skip(start).Take(osmNodeEndID - start + 1).ToList());
                geometry.SetFlagged(true);
                // Type IDs are looked up by road class and default to 1; a map value that is not
                // an integer makes int.Parse throw.
                geometry.LinkBehaviorTypeID = linkBehaviorTypes.ContainsKey(highway) ? int.Parse(linkBehaviorTypes[highway]) : 1;
                geometry.DisplayTypeID = displayTypes.ContainsKey(highway) ? int.Parse(displayTypes[highway]) : 1;

                geometry.GetLanewidths().AddRange(widthsPerLane);
                geometry.GetLaneAttributeIds().AddRange(Enumerable.Repeat(1, count));
                net.InsertLinkConnectorCoordinates(geometry, geometryShape);
                net.AddRoad(geometry);
                // Every piece keeps the lane types, but only the piece ending at the way's last
                // node gets LaneFlags. Inner pieces are therefore connected by angle alone.
                geometries.Add(new RoadLink { Link = geometry, LaneTypes = tagsAll, LinkType = highway, LaneFlags = osmNodeEndID == directionalNodes.Count - 1 ? tagsAll : null });
            }

            start = osmNodeEndID;
        }

        return geometries;
    }

    /// <summary>
    /// Shifts each point along the perpendicular (Y, -X) of its local direction. The offset is
    /// interpolated by path length from the start value to the end value. For example, (0,0),
    /// (10,0), (20,0) with offsets 2 to 4 moves the middle point by 3, to (10,-3).
    /// </summary>
    private static List<Point> OffsetPolyline(List<Point> xy, double offsetStartMeters, double offsetEndMeters)
    {
        var pathLengthValues = new double[xy.Count];

        for (var i = 1; i < xy.Count; i++)
            pathLengthValues[i] = pathLengthValues[i - 1] + (xy[i] - xy[i - 1]).Length;

        var output = new List<Point>();

        for (var i = 0; i < xy.Count; i++)
        {
            // Direction runs from the nearest distinct earlier point to the nearest distinct later
            // point, so duplicate points never give a zero direction; the end points use one side
            // only.
            var previousIndex = i - 1;
            var nextIndex = i + 1;

            while (previousIndex >= 0 && (xy[previousIndex] - xy[i]).Length < 0.001) previousIndex--;
            while (nextIndex < xy.Count && (xy[nextIndex] - xy[i]).Length < 0.001) nextIndex++;

            var alongside = (nextIndex < xy.Count ? xy[nextIndex] : xy[i]) - (previousIndex >= 0 ? xy[previousIndex] : xy[i]);

            if (alongside.Length < 0.001 || pathLengthValues.Last() == 0)    // degenerate geometry: keep the point unshifted
                output.Add(xy[i]);
            else
            {
                alongside.Normalize();
                var offsetMeters = offsetStartMeters + (offsetEndMeters - offsetStartMeters) * pathLengthValues[i] / pathLengthValues.Last();
                output.Add(xy[i] + new Vector(alongside.Y, -alongside.X) * offsetMeters);
            }
        }

        return output;
    }

    private static Vector GetEndDirection(LinkGeometry geometry, bool atEnd)
    {
        // Samples the first or last 15 m, or half the length of shorter links, so the direction
        // reflects the link end rather than its whole shape.
        var distance = Math.Min(15, geometry.Length * 0.5);
        var alongside = atEnd ? (geometry.GetPointAtDistance(geometry.Length) - geometry.GetPointAtDistance(geometry.Length - distance)) : (geometry.GetPointAtDistance(distance) - geometry.GetPointAtDistance(0));
        alongside.Normalize();
        return alongside;
    }

    private static double GetTurnAngle(RoadLink fromLink, RoadLink toLink)
    {
        // Gives the signed angle in degrees from the source's end direction to the target's start
        // direction; 0 means straight on, and the sign gives the side.
        return Vector.AngleBetween(GetEndDirection(fromLink.Link, true), GetEndDirection(toLink.Link, false));
    }

    /// <summary>
    /// Returns the 1-based lane of source where a connector of laneCount lanes attaches. Links
    /// within 30° of straight are treated as parallel. When the target is one of two or more of
    /// these, they are ordered by heading and then by ID, and the lanes of the links before the
    /// target give its offset. For example, source 4 lanes and parallel links of 2 and 2 lanes: the
    /// second link starts at lane 3. If the parallel links do not fit, the first gets lane 1, the
    /// last gets the top lanes, and middle ones fall through to the angle rules.
    /// </summary>
    private static int GetConnectorLane(RoadLink source, RoadLink target, List<RoadLink> all, bool isForwardDirection, int laneCount, bool allowShift)
    {
        var parallelLinks = all.Where(x => Math.Abs(isForwardDirection ? GetTurnAngle(source, x) : GetTurnAngle(x, source)) <= 30).ToList();
        if (parallelLinks.Count >= 2 && parallelLinks.Contains(target))
        {
            parallelLinks = isForwardDirection ? parallelLinks.OrderBy(x => GetHeadingToTarget(source, x)).ThenBy(f => f.Link.ID).ToList() : parallelLinks.OrderBy(x => GetTurnAngle(x, source)).ThenBy(f => f.Link.ID).ToList();
            var laneOffset = parallelLinks.TakeWhile(f => f != target).Sum(f => f.Link.NumofLanes);
            var laneOffsetOverflow = parallelLinks.SkipWhile(f => f != target).Skip(1).Sum(f => f.Link.NumofLanes);

            if (parallelLinks.Sum(f => f.Link.NumofLanes) <= source.Link.NumofLanes)
                return 1 + laneOffset;
            else if (laneOffset == 0)
                return 1;
            else if (laneOffsetOverflow == 0)
                return source.Link.NumofLanes - laneCount + 1;
        }

        var straightAngle = isForwardDirection ? GetTurnAngle(source, target) : GetTurnAngle(target, source);

        // Sharp turns to one side attach to the top laneCount lanes; sharp turns to the other
        // side, unshiftable connectors and connectors covering all lanes use lane 1.
        if (straightAngle > 30)
            return source.Link.NumofLanes - laneCount + 1;

        if (straightAngle < -30 || !allowShift || laneCount >= source.Link.NumofLanes)
            return 1;

        // For example, source 3 lanes and a 2-lane connector at 10° leave 1 free lane, which
        // CountLanesForTarget may shift.
        return 1 + CountLanesForTarget(source, target, all, isForwardDirection, source.Link.NumofLanes - laneCount);
    }

    private static int CountLanesForTarget(RoadLink source, RoadLink target, List<RoadLink> all, bool isForwardDirection, int freeLanes)
    {
        // Decides how many of the free lanes to skip. If any other link turns more than 30°, all
        // free lanes are skipped when every such turn is negative, and none otherwise.
        var turnAngles = all.Where(x => x != target).Select(x => isForwardDirection ? GetTurnAngle(source, x) : GetTurnAngle(x, source)).Where(x => Math.Abs(x) > 30).ToList();

        if (turnAngles.Count > 0)
            return turnAngles.All(x => x < 0) ? freeLanes : 0;

        var laneTypes = source.LaneTypes;
        if (laneTypes != null && laneTypes.Length == source.Link.NumofLanes)
        {
            var targetAngle = isForwardDirection ? GetTurnAngle(source, target) : GetTurnAngle(target, source);
            // Counts lanes from each end of the lane types that do not allow the target angle. For
            // example, with 1 free lane, rightCount 1 and leftCount 0, the result is min(1, 1 - 0)
            // = 1.
            var rightCount = laneTypes.TakeWhile(x => !IsTurnAllowed(x, targetAngle, null, null, 0)).Count();
            var leftCount = laneTypes.Reverse().TakeWhile(x => !IsTurnAllowed(x, targetAngle, null, null, 0)).Count();

            if (rightCount + leftCount >= freeLanes && rightCount + leftCount > 0)
                return Math.Min(rightCount, freeLanes - Math.Min(leftCount, freeLanes));
        }

        // Without usable tags, only main-road classes shift by all free lanes.
        return IsMainRoad(source) ? freeLanes : 0;
    }

    private static bool IsMainRoad(RoadLink link)
    {
        return link.LinkType == RuntimeGuard.Lookup(1924331085) || link.LinkType == RuntimeGuard.Lookup(1924331442);
    }

    private static double GetHeadingToTarget(RoadLink source, RoadLink target)
    {
        // Measures the angle from the source's end direction to a point up to 100 m along the
        // target. This separates links that leave at similar angles but diverge further on.
        var targetStart = source.Link.GetPointAtDistance(source.Link.Length);
        return Vector.AngleBetween(GetEndDirection(source.Link, true), target.Link.GetPointAtDistance(Math.Min(100, target.Link.Length)) - targetStart);
    }

    private static bool IsLinkRoad(RoadLink link)
    {
        return link.LinkType.EndsWith(RuntimeGuard.Lookup(1924342626));
    }

    private static bool IsTurnAllowed(string turnTag, double targetHeading, List<double> otherHeadings, bool? isStraightest, int sideHint)
    {
        // A null or blank tag allows every turn up to 150°, which is how untagged links are
        // checked.
        var tokens = (turnTag ?? string.Empty).Split(';');

        if (Math.Abs(targetHeading) > 150)
            return tokens.Contains(RuntimeGuard.Lookup(1924342454));

        if (string.IsNullOrWhiteSpace(turnTag) || turnTag == RuntimeGuard.Lookup(1924544722))
            return true;

        otherHeadings = (otherHeadings ?? new List<double>()).Where(x => x != 0).ToList();

        // Unless given, the target counts as straightest when it is within 60° and no other
        // nonzero heading is smaller in magnitude; exact zeros are removed from the others first.
        var straightest = isStraightest ?? (Math.Abs(targetHeading) < 60 && otherHeadings.All(x => Math.Abs(x) >= Math.Abs(targetHeading)));

        if (tokens.Any(IsMergeToken))
            return Math.Abs(targetHeading) < 60 & straightest;

        if (((isStraightest ?? Math.Abs(targetHeading) <= 30) || straightest) && tokens.Contains(RuntimeGuard.Lookup(1924342080)))
            return true;

        var isWithin60 = Math.Abs(targetHeading) < 60;

        // A side token allows the turn when the heading is more than 5° to that side and no other
        // heading lies further that way (or the target is not straightest), or when a side hint
        // points the same way within 60°.
        if (((targetHeading < -5 && (!straightest || !otherHeadings.Any(x => x < targetHeading))) || (isWithin60 && sideHint < 0)) && tokens.Any(IsRightTurnToken))
            return true;

        else if (((targetHeading > 5 && (!straightest || !otherHeadings.Any(x => x > targetHeading))) || (isWithin60 && sideHint > 0)) && tokens.Any(IsLeftTurnToken))
            return true;

        return tokens.Any(IsFallbackTurnToken);
    }

    internal static void AssignLanesToConnectors(VISSIMNetwork net, List<RoadLink> links)
    {
        // Lookups index links by their first and last source IDs, so links meet where one ends on
        // the node where another starts.
        var linksByStartNode = links.ToLookup(x => x.Link.GetSourceIds().First());
        var linksByEndNode = links.ToLookup(x => x.Link.GetSourceIds().Last());

        foreach (var link in links)
        {
            var endNode = link.Link.GetSourceIds().Last();
            // Excludes the link itself and its paired reverse, so no connector turns straight back
            // onto the same road.
            var outgoing = linksByStartNode[endNode].Where(x => x.Link.ID != link.Link.GetSequenceNumber() && x != link).ToList();

            foreach (var target in outgoing)
            {
                var incoming = linksByEndNode[endNode].Where(x => x.Link.ID != target.Link.GetSequenceNumber() && x != target).ToList();

                if (link.LaneFlags == null)
                {
                    var angle = GetTurnAngle(link, target);

                    // Untagged links connect to any target within 150°. Both connector ends are
                    // chosen by GetConnectorLane over the smaller of the two lane counts.
                    if (IsTurnAllowed(null, angle, null, null, 0))
                    {
                        var laneMax = Math.Min(link.Link.NumofLanes, target.Link.NumofLanes);
                        net.CreateLinkConnector(link.Link, target.Link, GetConnectorLane(link, target, outgoing, true, laneMax, true), GetConnectorLane(target, link, incoming, false, laneMax, true), laneMax);
                    }
                }
                else
                {
                    var turnAngle = GetTurnAngle(link, target);
                    List<int> lanes;

                    // For a single near-straight exit, every lane goes on, and only the excess
                    // lanes are dropped: U-turn lanes first, then lanes whose tag forbids the
                    // turn. For example, 4 lanes into 3 drops one lane.
                    if (outgoing.Count == 1 && Math.Abs(turnAngle) <= 60)
                    {
                        lanes = Enumerable.Range(1, link.Link.NumofLanes).ToList();
                        Func<int, bool> isUTurnLane = lane => IsTurnAllowed(link.LaneFlags[lane - 1], 180, null, null, 0);
                        var droppedLanes = lanes.Where(isUTurnLane).Concat(lanes.Where(lane => !isUTurnLane(lane) && !IsTurnAllowed(link.LaneFlags[lane - 1], turnAngle, null, null, 0))).Take(Math.Max(0, lanes.Count - target.Link.NumofLanes)).ToList();
                        lanes = lanes.Except(droppedLanes).ToList();
                    }
                    else
                    {
                        // Forks are exits within 60°. The target's main-link status is known only
                        // with exactly one non-link-road fork among several, and never when the
                        // source is itself a link road. Side is the sign of the heading difference
                        // to the nearest other fork.
                        var otherAngles = outgoing.Where(x => x != target).Select(x => GetTurnAngle(link, x)).ToList();
                        var forkLinks = outgoing.Where(x => Math.Abs(GetTurnAngle(link, x)) < 60).ToList();
                        var mainLinks = IsLinkRoad(link) ? new List<RoadLink>() : forkLinks.Where(x => !IsLinkRoad(x)).ToList();
                        bool? targetIsMainLink = mainLinks.Count != 1 || forkLinks.Count <= 1 ? null : target == mainLinks[0];
                        var otherFork = targetIsMainLink != false ? forkLinks.Where(x => x != target).OrderBy(x => Math.Abs(GetTurnAngle(link, x))).FirstOrDefault() : mainLinks[0];
                        var side = otherFork == null ? 0 : Math.Sign(GetHeadingToTarget(link, target) - GetHeadingToTarget(link, otherFork));

                        lanes = Enumerable.Range(1, link.Link.NumofLanes).Where(lane => IsTurnAllowed(link.LaneFlags[lane - 1], turnAngle, otherAngles, targetIsMainLink, side)).ToList();

                        Func<int, bool> isTurnOnlyLane = lane => !IsTurnAllowed(link.LaneFlags[lane - 1], 0, null, null, 0);
                        var isStraightest = targetIsMainLink ?? (Math.Abs(turnAngle) < 60 && otherAngles.Where(x => x != 0).All(x => Math.Abs(x) >= Math.Abs(turnAngle)));

                        // A target that is not the straightest takes only lanes that forbid
                        // straight-on, when any such lanes exist.
                        if (!isStraightest && lanes.Any(isTurnOnlyLane))
                            lanes = lanes.Where(isTurnOnlyLane).ToList();
                    }

                    // Groups consecutive lane numbers into blocks, one connector each; for
                    // example, lanes [1,2,4] give blocks [1,2] and [4].
                    for (var i = 0; i < lanes.Count;)
                    {
                        var j = i + 1;
                        while (j < lanes.Count && lanes[j] == lanes[j - 1] + 1) j++;

                        var numofLanes = Math.Min(j - i, target.Link.NumofLanes);

                        // Only a near-straight block covering every source lane may shift. For
                        // such a block, the start lane comes from GetConnectorLane when the target
                        // is narrower.
                        var coversAllLanes = j - i == link.Link.NumofLanes && Math.Abs(turnAngle) <= 30;

                        var targetLane = GetConnectorLane(target, link, incoming, false, numofLanes, coversAllLanes);
                        var rowFrom = coversAllLanes && numofLanes < j - i ? GetConnectorLane(link, target, outgoing, true, numofLanes, true) : lanes[i];
                        // Clamps the target lane so the connector fits within the target's lanes.
                        var rowTo = Math.Min(targetLane, target.Link.NumofLanes - numofLanes + 1);

                        net.CreateLinkConnector(link.Link, target.Link, rowFrom, rowTo, numofLanes);

                        // remaining tagged source lanes of this block join the last target lane
                        if (!coversAllLanes)
                            for (var lane = lanes[i] + numofLanes; lane <= lanes[j - 1]; lane++)
                            {
                                // Lanes whose tag is blank or is the value IsTurnAllowed treats as
                                // allowing every turn get no extra connector. For example, lanes
                                // 1–3 into a 2-lane target: lane 3 joins target lane rowTo + 1.
                                if (!string.IsNullOrWhiteSpace(link.LaneFlags[lane - 1]) && link.LaneFlags[lane - 1] != RuntimeGuard.Lookup(1924544722))
                                    net.CreateLinkConnector(link.Link, target.Link, lane, rowTo + numofLanes - 1, 1);
                            }

                        i = j;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs a built link with its road class and its reversed turn-lane arrays; index lane number
    /// minus one reads a lane's entry.
    /// </summary>
    internal sealed class RoadLink
    {
        internal LinkGeometry Link;

        /// <summary>
        /// Set only on the last piece of a way; when null, connectors are chosen by angle alone.
        /// </summary>
        internal string[] LaneFlags;

        internal string[] LaneTypes;

        internal string LinkType;
    }
}
