/*
 * Builds a set of road ways from OSM data so that two network connectors can be matched to real
 * roads and checked against each other. LoadFromFile and FromItems first compute the bounding box
 * of all link points, inflated by 100 units on each side. They then hand Construct one or more
 * fetchers of OSM elements, and Construct fills the node map and way list that the instance keeps.
 * TryValidateConnection later maps each connector to its nearest matching way through
 * NearestTravelWay and _NextSegment and compares tag-derived fields of the two ways. LoadFromFile
 * also keys its result by a signature, so an unchanged input reuses the graph already stored on
 * the network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using OsmSharp;
using VHelper.Widgets.PlotCanvas;

/// <summary>
/// 用路网文件和OSM文件共同验证路网文件的路口通行性
/// </summary>
internal sealed partial class RoadNetworkBuilder
{
    /// <summary>
    /// Case-insensitive set of accepted values for the tag that Construct checks on each way; a way
    /// whose value is not in this set is dropped.
    /// </summary>
    private static readonly HashSet<string> Set_tags_filter = new(StringComparer.OrdinalIgnoreCase) { StringTable.Lookup(114452833), StringTable.Lookup(114452850), StringTable.Lookup(114452806), StringTable.Lookup(114452808), StringTable.Lookup(114452824), StringTable.Lookup(114456477), StringTable.Lookup(114456554), StringTable.Lookup(114453192), StringTable.Lookup(114453028), StringTable.Lookup(114446581), StringTable.Lookup(114452997), StringTable.Lookup(114453115), StringTable.Lookup(114453001), StringTable.Lookup(114453161), StringTable.Lookup(114453125), StringTable.Lookup(114453140), StringTable.Lookup(114453217), StringTable.Lookup(114453244) };
    /// <summary>
    /// 验证哈希，用于即时处理 OSM 验证未改变时重复导入问题
    /// </summary>
    private string? _VerificationSignature;
    /// <summary>
    /// Ways that passed the filters in Construct and kept at least one segment.
    /// </summary>
    private readonly List<WayInfo> _Ways = [];
    /// <summary>
    /// Maps an OSM node id to its position in network coordinates, holding only nodes that fall
    /// inside the inflated bounds.
    /// </summary>
    private readonly Dictionary<long, Point> _Nodes = [];
    /// <summary>
    /// 用网络数据和OSM数据构造图形
    /// </summary>
    /// <param name="network">网络数据</param>
    /// <param name="osmFile">OSM数据文件</param>
    internal static RoadNetworkBuilder LoadFromFile(VHelper.VISSIMNetwork network, string osmFile, bool fEditing)
    {
        // Using the full path keeps the signature the same however the caller spelled the path.
        var info = new FileInfo(Path.GetFullPath(osmFile));
        if (!info.Exists)
        {
            throw new IOException(StringTable.Lookup(114446586));
        }
        if (network.RefPointMap == default(Point))
        {
            throw new InvalidDataException(StringTable.Lookup(114446350));
        }
        // Rect.Empty unioned with the first point becomes a zero-size rect at that point, so
        // IsEmpty stays true only when no link has any points.
        Rect englobing = Rect.Empty;
        foreach (var link in network.LinkConnectorsDict.Values)
        {
            foreach (var point in link.GetPoints())
            {
                englobing.Union(point);
            }
        }
        if (englobing.IsEmpty)
        {
            throw new InvalidDataException(StringTable.Lookup(114446423));
        }
        // Inflating grows each side by 100, so OSM nodes just outside the network's extent are
        // still kept.
        englobing.Inflate(100, 100);

        // Every input that affects the result goes into the signature, joined by one looked-up
        // separator: file identity, size and write time, both reference points, the vertical
        // bounds and the box. Changing any of them forces a rebuild.
        var signature = string.Concat(info.FullName, StringTable.Lookup(114325337),
            info.Length, StringTable.Lookup(114325337),
            info.LastWriteTimeUtc.Ticks, StringTable.Lookup(114325337),
            network.RefPointMap, StringTable.Lookup(114325337),
            network.RefPointNet, StringTable.Lookup(114325337),
            network.Bounds.MinY, StringTable.Lookup(114325337),
            network.Bounds.MaxY, StringTable.Lookup(114325337),
            englobing);

        // Reuse happens only when the network's current graph carries an equal signature;
        // FromItems does not set one, so its graphs are not reused here.
        if (network.ConnectorGraph?._VerificationSignature == signature)
        {
            return network.ConnectorGraph;
        }

        var res = new RoadNetworkBuilder { _VerificationSignature = signature };
        // A single fetcher reads the whole file; Construct invokes it twice, once for nodes and
        // once for ways.
        res.Construct(network, englobing, new Func<IEnumerable<OsmGeo>>[] { () => ReadOsmFile(info.FullName) });
        if (res._Ways.Count == 0)
        {
            throw new InvalidDataException(StringTable.Lookup(114446423));
        }

        // Only in editing mode is the new graph stored on the network, which is what lets the next
        // call with the same signature return early.
        if (fEditing)
        {
            network.ConnectorGraph = res;
        }

        return res;
    }
    /// <summary>
    /// Unlike LoadFromFile, returns null rather than throwing when there are no payloads or no link
    /// points, and throws for an empty result only when editing.
    /// </summary>
    internal static RoadNetworkBuilder? FromItems(VHelper.VISSIMNetwork network, IList<CompressedPayload> fetchers, bool fEditing)
    {
        if (fetchers.Count == 0)
        {
            return null;
        }
        if (network.RefPointMap == default(Point))
        {
            throw new InvalidDataException(StringTable.Lookup(114446350));
        }
        Rect englobing = Rect.Empty;
        foreach (var link in network.LinkConnectorsDict.Values)
        {
            foreach (var point in link.GetPoints())
            {
                englobing.Union(point);
            }
        }
        if (englobing.IsEmpty)
        {
            return null;
        }
        englobing.Inflate(100, 100);

        var res = new RoadNetworkBuilder();
        // Payloads are ordered by Timestamp so that, in Construct, later payloads overwrite
        // earlier nodes and ways with the same id.
        res.Construct(network, englobing, fetchers.OrderBy(child => child.Timestamp).Select(child => new Func<IEnumerable<OsmGeo>>(() => ReadPayload(child))));

        if (fEditing && res._Ways.Count == 0)
        {
            throw new InvalidDataException(StringTable.Lookup(114446423));
        }
        return res;
    }
    private void Construct(VHelper.VISSIMNetwork network, Rect englobing, IEnumerable<Func<IEnumerable<OsmGeo>>> fetchers)
    {
        // Materialising the list fixes the fetcher sequence, so both passes call the same
        // delegates in the same order; nodes come first because the way filter and the segment
        // build both look up _Nodes.
        var list = fetchers.ToList();

        // 先获得所有的 Node
        foreach (var fetcher in list)
        {
            foreach (var node in fetcher().OfType<Node>())
            {
                // A node is kept only when it has an id and both coordinates, converts to a
                // position, and that position lies inside englobing; a later duplicate id replaces
                // the earlier position.
                if (node.Id is not null and var id && node.Latitude is not null and var lat && node.Longitude is not null and var lon && network.LatLongToVHelperXY(lat.Value, lon.Value) is { } pt && englobing.Contains(pt))
                {
                    _Nodes[id.Value] = pt;
                }
            }
        }

        var waydict = new Dictionary<long, WayInfo>();
        foreach (var fetcher in list)
        {
            foreach (var way in fetcher().OfType<Way>())
            {
                if (way.Id == null)
                {
                    continue;
                }
                // Removing first means a later copy of a way that fails the filters also discards
                // an earlier accepted copy: way 7 accepted from payload A and then rejected from
                // payload B ends up absent.
                waydict.Remove(way.Id.Value);
                // A way needs at least two node ids, the filter tag with a value in
                // Set_tags_filter, and at least one node already in _Nodes.
                if (way.Nodes == null || way.Nodes.Length < 2 ||
                    way.Tags?.ContainsKey(StringTable.Lookup(114455864)) != true || !Set_tags_filter.Contains(way.Tags[StringTable.Lookup(114455864)]) || !way.Nodes.Any(ContainsNode))
                {
                    continue;
                }
                // When its tag is absent, lanesF or lanesB falls back to the same looked-up
                // default, which the flags below treat as not set.
                var lanesF = way.Tags.ContainsKey(StringTable.Lookup(114446822)) ? way.Tags[StringTable.Lookup(114446822)] : StringTable.Lookup(114446825);
                var lanesB = way.Tags.ContainsKey(StringTable.Lookup(114446832)) ? way.Tags[StringTable.Lookup(114446832)] : StringTable.Lookup(114446825);
                var speed = 0;
                // A present but non-integer value skips the way entirely; an absent tag leaves
                // speed at 0.
                if (way.Tags.ContainsKey(StringTable.Lookup(114446787)) && !int.TryParse(way.Tags[StringTable.Lookup(114446787)], out speed))
                {
                    continue;
                }
                waydict[way.Id.Value] = new WayInfo
                {
                    wayId = way.Id.Value,
                    nodeIds = way.Nodes,
                    hasLaneCount = way.Tags.ContainsKey(StringTable.Lookup(114446787)),
                    hasFirstName = lanesF != StringTable.Lookup(114446825) && lanesF != StringTable.Lookup(114446807) && lanesF != StringTable.Lookup(114323321),
                    hasSecondName = lanesB != StringTable.Lookup(114446825) && lanesB != StringTable.Lookup(114446807) && lanesB != StringTable.Lookup(114323321),
                    laneCount = speed,
                };
            }
        }

        _Ways.AddRange(waydict.Values);

        foreach (var way in _Ways)
        {
            // Each consecutive pair of node ids becomes a segment when both nodes are known and
            // sit at different points, so a way with ids [1,2,3] where node 2 lies outside the
            // bounds gets no segments.
            for (int i = 1; i < way.nodeIds.Length; ++i)
            {
                if (_Nodes.TryGetValue(way.nodeIds[i - 1], out var start) && _Nodes.TryGetValue(way.nodeIds[i], out var end) && start != end)
                {
                    way.segments.Add(Tuple.Create(start, end));
                }
            }
        }

        // Ways left without any segment cannot be matched geometrically and are dropped.
        _Ways.RemoveAll(child => child.segments.Count == 0);
    }

    /// <summary>
    /// 验证两个路口几何关系的合理性
    /// </summary>
    /// <param name="xv1">路口1</param>
    /// <param name="xv2">路口2</param>
    /// <param name="refPointMap">当前鼠标位置</param>
    /// <param name="bWarning">告知错误原因</param>
    /// <returns>结果</returns>
    internal bool TryValidateConnection(LinkConnector xv1, LinkConnector xv2, Point refPointMap, out string? bWarning)
    {
        // Returns true only when a warning is produced; false covers both unresolved connectors
        // and pairs with nothing to report.
        bWarning = null;

        var way1 = NearestTravelWay(xv1, refPointMap);
        var way2 = NearestTravelWay(xv2, refPointMap);

        if (way1 == null || way2 == null || way1.wayId == way2.wayId)
        {
            return false;
        }

        // A shared node near the given point ends the check with no warning.
        if (way1.nodeIds.Intersect(way2.nodeIds).Any(node => IsNodeNear(node, refPointMap)))
        {
            return false;
        }

        // First case: the laneCount values differ and at least one of the four flags is set on
        // either way. For example, values 50 and 30 with way1.hasFirstName true raise the flag.
        var flag = way1.laneCount != way2.laneCount && (way1.hasFirstName || way2.hasFirstName || way1.hasSecondName || way2.hasSecondName);
        // The second and third cases apply only when neither way has the tag behind laneCount: the
        // ways disagree on one flag while both lack the other.
        flag |= !way1.hasLaneCount && !way2.hasLaneCount && way1.hasFirstName != way2.hasFirstName && !way1.hasSecondName && !way2.hasSecondName;
        flag |= !way1.hasLaneCount && !way2.hasLaneCount && way1.hasSecondName != way2.hasSecondName && !way1.hasFirstName && !way2.hasFirstName;

        if (!flag)
        {
            return false;
        }

        // The message is formatted from the looked-up template with both way ids and both
        // laneCount values.
        bWarning = string.Format(StringTable.Lookup(114446811), way1.wayId, way2.wayId, way1.laneCount, way2.laneCount);
        return true;
    }
    /// <summary>
    /// Picks the way that runs alongside the connector near the cursor, or null when no way
    /// qualifies or the best match is ambiguous.
    /// </summary>
    private WayInfo? NearestTravelWay(LinkConnector link, Point cursor)
    {
        // d is the distance along the connector to the point nearest the cursor, used to read the
        // local direction.
        var d = _NextSegment(link.GetPoints(), cursor);
        var direction = link.GetDirectionAt(d);
        if (direction.Length == 0)
        {
            return null;
        }
        direction.Normalize();
        // Three samples are taken: 8 units back along the connector, the cursor itself, and 8
        // units ahead, clamped to the connector's length.
        var sample = new[] { link.GetPointAt(Math.Max(0, d - 8)), cursor, link.GetPointAt(Math.Min(link.Length, d + 8)) };

        var list = new List<Tuple<WayInfo, double>>();
        foreach (var way in _Ways)
        {
            double total = 0;
            bool valid = true;
            foreach (var point in sample)
            {
                var mind = double.PositiveInfinity;
                foreach (var seg in way.segments)
                {
                    var v = seg.Item2 - seg.Item1;
                    // AngleBetween gives degrees; taking the smaller of theta and 180 - theta lets
                    // a segment drawn in either direction count, so 170 degrees passes as 10.
                    var theta = Math.Abs(Vector.AngleBetween(direction, v));
                    if (Math.Min(theta, 180 - theta) > 15)
                    {
                        continue;
                    }
                    // gam clamps the projection to [0,1], giving the distance to the segment
                    // itself rather than to its infinite line.
                    var gam = Math.Max(0d, Math.Min(1d, Vector.Multiply(point - seg.Item1, v) / v.LengthSquared));
                    mind = Math.Min(mind, (point - (seg.Item1 + gam * v)).Length);
                }
                // A sample farther than 15 units from every aligned segment rejects the whole way;
                // this includes the case where no segment is aligned and mind stays infinite.
                if (mind > 15)
                {
                    valid = false;
                    break;
                }
                total += mind;
            }
            if (valid)
            {
                // The score is the mean distance over the samples; distances 2, 4 and 6 give 4.
                list.Add(Tuple.Create(way, total / sample.Length));
            }
        }

        var orderedways = list.OrderBy(pair => pair.Item2).ToList();
        if (orderedways.Count == 0)
        {
            return null;
        }

        var closest = orderedways[0].Item1;
        // If IsAmbiguous holds for any other candidate against the closest, no way is returned.
        if (orderedways.Skip(1).Any(pair => IsAmbiguous(pair, closest, orderedways)))
        {
            return null;
        }

        return closest;
    }
    /// <summary>
    /// Returns the arc length along the polyline to the point nearest pt, and 0 for fewer than two
    /// points. For (0,0),(10,0),(10,10) and pt (12,5), the first segment's nearest point (10,0) is
    /// at squared distance 29 and the second's (10,5) is at 4, so the result is 10 + 0.5 × 10 = 15.
    /// </summary>
    private static double _NextSegment(IList<Point> curve, Point pt)
    {
        double mind = double.PositiveInfinity, index = 0, segments = 0;
        for (int i = 1; i < curve.Count; ++i)
        {
            var segment = curve[i] - curve[i - 1];
            // Zero-length segments use factor 0 to avoid dividing by zero.
            var factor = segment.LengthSquared > 0 ? Math.Max(0d, Math.Min(1d, Vector.Multiply(pt - curve[i - 1], segment) / segment.LengthSquared)) : 0;
            var cand = (pt - (curve[i - 1] + factor * segment)).LengthSquared;
            // Strict less-than keeps the earliest segment on a tie.
            if (cand < mind)
            {
                mind = cand;
                index = segments + factor * segment.Length;
            }
            segments += segment.Length;
        }
        return index;
    }
    /// <summary>
    /// Used as the way filter: true when the node id survived the bounds check.
    /// </summary>
    private bool ContainsNode(long nodeId)
    {
        return _Nodes.ContainsKey(nodeId);
    }

    /// <summary>
    /// One accepted OSM way, holding the values Construct derived from its tags and the segments
    /// built from its known nodes.
    /// </summary>
    private sealed class WayInfo
    {
        internal long wayId;
        internal bool hasFirstName;
        internal bool hasSecondName;
        internal bool hasLaneCount;
        /// <summary>
        /// The integer parsed from the same tag that sets hasLaneCount, or 0 when that tag is
        /// absent.
        /// </summary>
        internal int laneCount;
        internal long[] nodeIds;
        internal readonly List<Tuple<Point, Point>> segments = [];
    }
}
