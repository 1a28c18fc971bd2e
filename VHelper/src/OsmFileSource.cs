/*
 * Builds an index of OpenStreetMap road ways that lie near the network's connector links, then
 * reports whether two links meet map ways that disagree on lane count or on the foot and bicycle
 * tags. LoadFromFile and LoadFromSources compute the connector bounding box and pass one or more
 * reader functions to IndexGeometry. IndexGeometry fills nodePoints first and segments second, so
 * the node pass must finish before ways are filtered. AreConflicting calls FindNearestSegment for
 * each link, which uses ProjectDistance and the edge lists built during indexing. A loaded
 * instance can be stored on the network and reused while its cacheKey still matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using OsmSharp;
using OsmSharp.Streams;
using VHelper;

/// <summary>
/// Reads road segments from OpenStreetMap data.
/// </summary>
internal sealed partial class OsmFileSource
{
    /// <summary>
    /// Only ways with these tags are considered
    /// </summary>
    static readonly HashSet<string> excludedWayTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "trunk",
        "motorway",
        "primary",
        "secondary",
        "tertiary",
        "road",
        "residential",
        "busway", "cycleway", "footway", "living_street", "path",
        "service",
        "track", "pedestrian", "bridleway", "corridor",
        "unclassified",
        "steps"
    };

    /// <summary>
    /// Fingerprint of the file and network state this index was built from; it stays null for
    /// instances made by LoadFromSources, so those never match the key check in LoadFromFile.
    /// </summary>
    string cacheKey;

    /// <summary>
    /// Ways kept after filtering, each with at least one edge once IndexGeometry has run;
    /// FindNearestSegment scans all of them on every call.
    /// </summary>
    readonly List<RoadSegment> segments = [];

    /// <summary>
    /// Screen positions of OSM nodes inside the inflated connector box, keyed by node id; a missing
    /// id marks a node as out of range for way filtering, edge building and the shared-node test in
    /// AreConflicting.
    /// </summary>
    readonly Dictionary<long, Point> nodePoints = [];

    public OsmFileSource()
    {

    }

    /// <summary>
    /// Reads a local OpenStreetMap file for the area around the connectors of the network.
    /// </summary>
    internal static OsmFileSource LoadFromFile(VISSIMNetwork network, string filePath, bool saveCacheFile)
    {
        FileInfo file = new(Path.GetFullPath(filePath));

        if (!file.Exists)
        {
            throw new IOException($"OpenStreetMap file at \"{file.FullName}\" does not exist.");
        }

        // The reference point is compared with the default Point (0,0), so a reference point
        // exactly at the origin counts as undefined.
        if (network.RefPointMap == default(Point))
        {
            throw new InvalidDataException("Cannot load local OpenStreetMap Data: No reference point defined.");
        }

        // get the bounds of all connectors
        Rect rect = Rect.Empty;

        // Starting from Rect.Empty, the first union gives a zero-size rectangle at that point, and
        // later points widen it.
        foreach (LinkModel link in network.LinkConnectorsDict.Values)
        {
            foreach (Point pm in link.GetPolyline())
            {
                rect.Union(pm);
            }
        }

        if (rect.IsEmpty)
        {
            throw new InvalidDataException("Cannot load local OpenStreetMap Data: No potential connector link connections found.");
        }

        // Grows the box by 100 units on each side, so a 50 by 20 box becomes 250 by 220 and nodes
        // up to 100 units beyond any connector point are still kept.
        rect.Inflate(100, 100);

        // Any change to the file's size or write time, the reference points, the bounds fit values
        // or the connector box gives a different key and forces a rebuild.
        string key = file.FullName + "#" +
            file.Length + "#" +
            file.LastWriteTimeUtc.Ticks + "#" +
            network.RefPointMap + "#" +
            network.OriginalVISSIMRefPointNet + "#" +
            network.Bounds.GetMeanAbsoluteError() + "#" +
            network.Bounds.GetCorrelation() + "#" +
            rect;

        // Reuse skips parsing entirely and returns the very instance the network already holds.
        if (network.SourceInterface?.cacheKey == key)
        {
            return network.SourceInterface;
        }

        OsmFileSource cache = new()
        {
            cacheKey = key
        };

        // A single factory is passed; IndexGeometry calls it once per pass, so the file is opened
        // and parsed twice, once for nodes and once for ways.
        cache.IndexGeometry(network, rect, [() => ReadFile(file.FullName)]);

        // An index with no usable ways is rejected before it can be stored on the network.
        if (cache.segments.Count == 0)
        {
            throw new InvalidDataException("Cannot load local OpenStreetMap Data: No potential connector link connections found.");
        }

        // Only with saveCacheFile set does the result become the network's stored instance, and
        // thus a candidate for the key check on later calls.
        if (saveCacheFile)
        {
            network.SourceInterface = cache;
        }

        return cache;
    }

    /// <summary>
    /// Creates a source from already loaded OSM packages.
    /// </summary>
    internal static OsmFileSource LoadFromSources(VISSIMNetwork network, IList<CompressedPackage> loadedSources, bool throwIfEmpty)
    {
        // Returns null rather than throwing when there is nothing to read, whatever throwIfEmpty
        // says.
        if (loadedSources.Count == 0)
        {
            return null;
        }

        if (network.RefPointMap == default(Point))
        {
            throw new InvalidDataException("Cannot load local OpenStreetMap Data: No reference point defined.");
        }

        Rect rect = Rect.Empty;

        foreach (LinkModel link in network.LinkConnectorsDict.Values)
        {
            foreach (Point pm in link.GetPolyline())
            {
                rect.Union(pm);
            }
        }

        // No connector points means no area to filter by, so null is returned.
        if (rect.IsEmpty)
        {
            return null;
        }

        rect.Inflate(100, 100);

        OsmFileSource cache = new();

        // Oldest packages come first, so a way present in several packages ends up with its
        // reading from the newest one, since IndexGeometry lets later readings replace earlier
        // ones.
        cache.IndexGeometry(network, rect, loadedSources
            .OrderBy(source => source.CreatedUtc)
            .Select<CompressedPackage, Func<IEnumerable<OsmGeo>>>(source => () => ReadSource(source)));

        // With throwIfEmpty false an empty index is returned, on which AreConflicting always
        // reports no conflict.
        if (throwIfEmpty && cache.segments.Count == 0)
        {
            throw new InvalidDataException("Cannot load local OpenStreetMap Data: No potential connector link connections found.");
        }

        return cache;
    }

    void IndexGeometry(VISSIMNetwork network, Rect connectorRect, IEnumerable<Func<IEnumerable<OsmGeo>>> osmSources)
    {
        // Each stored factory is called once per pass below, giving a fresh enumeration of its
        // data each time.
        List<Func<IEnumerable<OsmGeo>>> sourceList = [.. osmSources];

        // memorise all osm nodes inside the rectangle
        foreach (Node node in sourceList.SelectMany(source => source()).OfType<Node>())
        {
            // Nodes without id or coordinates can't be placed and are dropped.
            if (!node.Id.HasValue || !node.Latitude.HasValue || !node.Longitude.HasValue)
            {
                continue;
            }

            Point mapPoint = network.Frame.ToGeoPointScreen(node.Latitude.Value, node.Longitude.Value);

            if (!connectorRect.Contains(mapPoint))
            {
                continue;
            }

            // A node id read again from a later source overwrites the earlier position.
            nodePoints[node.Id.Value] = mapPoint;
        }

        Dictionary<long, RoadSegment> osmSegments = [];

        // all segments of ways, put them in a dictionary so multiparsed keys are overwritten
        foreach (Way way in sourceList.SelectMany(source => source()).OfType<Way>())
        {
            if (!way.Id.HasValue)
            {
                continue;
            }

            // Removing first means the last reading of a way id decides: if that reading fails the
            // filters below, an earlier accepted version is dropped too.
            osmSegments.Remove(way.Id.Value);

            // A way is kept only with at least two nodes, a highway value found in
            // excludedWayTypes (compared ignoring case) and at least one node inside the connector
            // box.
            if (way.Nodes == null ||
                way.Nodes.Length < 2 ||
                way.Tags?.ContainsKey("highway") != true ||
                !excludedWayTypes.Contains(way.Tags["highway"]) ||
                // don't consider ways that have no nodes in the desired rectangle
                way.Nodes.Any(HasNodePoint) == false)
            {
                continue;
            }

            // A missing foot or bicycle tag counts as yes, which gives a false flag below.
            string foot = way.Tags.ContainsKey("foot") ? way.Tags["foot"] : "yes";
            string bicycle = way.Tags.ContainsKey("bicycle") ? way.Tags["bicycle"] : "yes";
            int lanes = 0;

            // A lanes value that is not a plain integer, such as 2;3, discards the whole way; a
            // missing tag leaves LaneCount at 0.
            if (way.Tags.ContainsKey("lanes") && !int.TryParse(way.Tags["lanes"], out lanes))
            {
                continue;
            }

            // ForwardAllowed is true only for a foot value other than yes, agricultural or
            // private, and BackwardAllowed applies the same rule to bicycle; foot=no gives true,
            // while foot=yes or no foot tag gives false.
            osmSegments[way.Id.Value] = new RoadSegment()
            {
                Id = way.Id.Value,
                NodeIds = way.Nodes,
                HasLaneTag = way.Tags.ContainsKey("lanes"),
                ForwardAllowed = foot != "yes" && foot != "agricultural" && foot != "private",
                BackwardAllowed = bicycle != "yes" && bicycle != "agricultural" && bicycle != "private",
                LaneCount = lanes
            };
        }

        // adding segments that were parsed in multiple files
        segments.AddRange(osmSegments.Values);

        // create a list of edges of the ways
        foreach (RoadSegment segment in segments)
        {
            // A consecutive node pair becomes an edge only if both nodes were stored and their
            // positions differ, so every edge has nonzero length, which FindNearestSegment needs
            // when dividing by its squared length.
            int nodeIndex = 1;

            while (nodeIndex < segment.NodeIds.Length)
            {
                if (nodePoints.TryGetValue(segment.NodeIds[nodeIndex - 1], out Point first) &&
                    nodePoints.TryGetValue(segment.NodeIds[nodeIndex], out Point second) && first != second)
                {
                    segment.Edges.Add(Tuple.Create(first, second));
                }

                nodeIndex++;
            }
        }

        // Ways whose stored nodes never sit next to each other, for example nodes 1 and 3 inside
        // the box but node 2 outside, get no edges and are dropped.
        segments.RemoveAll(segment => segment.Edges.Count == 0);
    }

    /// <summary>
    /// Streams the XML lazily: the file is opened only when enumeration starts and closed when it
    /// ends or is abandoned, so each pass in IndexGeometry reopens it.
    /// </summary>
    static IEnumerable<OsmGeo> ReadFile(string path)
    {
        using Stream stream = File.OpenRead(path);
        IEnumerable<OsmGeo> geos = new XmlOsmStreamSource(stream);

        foreach (OsmGeo geo in geos)
        {
            yield return geo;
        }
    }

    /// <summary>
    /// Checks whether the road segments found for both links conflict at the given point
    /// </summary>
    internal bool AreConflicting(LinkModel from, LinkModel to, Point point, out string message)
    {
        message = null;

        RoadSegment fromLink = FindNearestSegment(from, point);
        RoadSegment toLink = FindNearestSegment(to, point);

        // No conflict is reported when either link has no unambiguous match or both links match
        // the same way.
        if (fromLink == null || toLink == null || fromLink.Id == toLink.Id)
        {
            return false;
        }

        // the segments already meet at a node near the point
        if (fromLink.NodeIds.Intersect(toLink.NodeIds).Any(nodeId => nodePoints.TryGetValue(nodeId, out Point nodePoint) && (nodePoint - point).Length < 15))
        {
            // The two ways share a stored node less than 15 units from the point, so they count as
            // properly joined.
            return false;
        }

        // Differing lane counts conflict if any of the four flags is set; an untagged way counts
        // as 0 lanes, so a 2-lane way with ForwardAllowed against an untagged way conflicts.
        bool conflict = fromLink.LaneCount != toLink.LaneCount &&
            (fromLink.ForwardAllowed || toLink.ForwardAllowed || fromLink.BackwardAllowed || toLink.BackwardAllowed);

        // For two ways without lanes tags and neither with BackwardAllowed, exactly one having
        // ForwardAllowed is a conflict; the next rule mirrors this with the flags swapped.
        conflict |= !fromLink.HasLaneTag &&
            !toLink.HasLaneTag &&
            fromLink.ForwardAllowed != toLink.ForwardAllowed &&
            !fromLink.BackwardAllowed &&
            !toLink.BackwardAllowed;

        conflict |= !fromLink.HasLaneTag &&
            !toLink.HasLaneTag &&
            fromLink.BackwardAllowed != toLink.BackwardAllowed &&
            !fromLink.ForwardAllowed &&
            !toLink.ForwardAllowed;

        if (!conflict)
        {
            return false;
        }

        // The message gives the way ids and lane counts, with 0 for a way that had no lanes tag.
        message = string.Format("Connection between connectorLinks {0} and {1} uniquely exists. {2} and {3} lanes",
            fromLink.Id,
            toLink.Id,
            fromLink.LaneCount,
            toLink.LaneCount);

        return true;
    }

    /// <summary>
    /// try to find the road segment that runs closest along the link
    /// </summary>
    /// <param name="link">The link where we want to search a segment</param>
    /// <param name="snapPos">position on the link</param>
    RoadSegment FindNearestSegment(LinkModel link, Point snapPos)
    {
        // The link position nearest to snapPos gives the tangent for the parallel test; a zero
        // tangent leaves nothing to compare, so no way is chosen.
        double traveledDistance = ProjectDistance(link.GetPolyline(), snapPos);
        Vector direction = link.GetVectorAtDistance(traveledDistance);
        if (direction.Length == 0)
        {
            return null;
        }

        direction.Normalize();

        // Samples 8 units before and after the point, clamped to the link's ends; at distance 3
        // the first sample is taken at 0.
        Point[] testPoints = [
            link.GetPointAtDistance(Math.Max(0, traveledDistance - 8)),
            snapPos,
            link.GetPointAtDistance(Math.Min(link.Length, traveledDistance + 8)),
        ];

        List<Tuple<RoadSegment, double>> deviations = [];

        foreach (RoadSegment segment in segments)
        {
            double closestOverallDistance = 0;
            bool allPointsInRange = true;

            foreach (Point test in testPoints)
            {
                double closestSegDistance = double.PositiveInfinity;
                // find closest edge
                foreach (Tuple<Point, Point> edge in segment.Edges)
                {
                    Vector edgeVector = edge.Item2 - edge.Item1;
                    // check if the 2 segments run parallel. if not, skip
                    double angle = Math.Abs(Vector.AngleBetween(direction, edgeVector));

                    // AngleBetween gives signed degrees; folding with 180 minus the angle accepts
                    // edges running either way, so 170 degrees counts as 10 and passes, while 30
                    // is skipped.
                    if (Math.Min(angle, 180 - angle) > 15)
                    {
                        continue;
                    }

                    // find closest point to test in edge
                    double fraction = Math.Max(0, Math.Min(1, Vector.Multiply(test - edge.Item1, edgeVector) / edgeVector.LengthSquared));

                    // The fraction clamps the projection to the edge's ends; for an edge from
                    // (0,0) to (10,0) and test point (14,3) the fraction is 1 and the distance 5.
                    closestSegDistance = Math.Min(closestSegDistance, (test - (edge.Item1 + (fraction * edgeVector))).Length);
                }

                // A test point with no parallel edge within 15 units, including no parallel edge
                // at all, rejects the whole way.
                if (closestSegDistance > 15)
                {
                    allPointsInRange = false;
                    break;
                }

                closestOverallDistance += closestSegDistance;
            }

            if (allPointsInRange)
            {
                // The score is the mean distance of the three test points to their nearest
                // parallel edges.
                deviations.Add(Tuple.Create(segment, closestOverallDistance / testPoints.Length));
            }
        }

        // get closest one
        deviations = [.. deviations.OrderBy(deviation => deviation.Item2)];

        if (deviations.Count == 0)
        {
            return null;
        }
        else
        {
            // if there are at least 2 options existing, don't choose
            RoadSegment closestSegment = deviations[0].Item1;
            // If another way scores within 1 unit of the best, the match is ambiguous and null is
            // returned; 3.2 and 3.9 give null, while 3.2 and 5.0 pick the first.
            bool atLeastTwoNearTheLink = deviations.Skip(1).Any(deviation => { return Math.Abs(deviation.Item2 - deviations[0].Item2) < 1; });

            return atLeastTwoNearTheLink ? null : closestSegment;
        }
    }

    /// <summary>
    /// Retrieves the distance traveled along the coordinate path to the given point.
    /// </summary>
    /// <returns>The distance along the path to the closest point.</returns>
    static double ProjectDistance(IList<Point> points, Point pNear)
    {
        // Squared distances are compared, and strict less-than keeps the earliest piece on ties.
        // For (0,0),(10,0),(10,10) and pNear (12,5), the first piece is nearest at its end with
        // squared distance 29 and the second at fraction 0.5 with 4, so the result is 10 + 5 = 15.
        double dClosest = double.PositiveInfinity;
        double traveledDistanceClosest = 0;
        double traveledDistance = 0;

        for (int segmentI = 1; segmentI < points.Count; segmentI++)
        {
            Vector ab = points[segmentI] - points[segmentI - 1];

            // Zero-length pieces use fraction 0 and are measured from their start. With fewer than
            // two points the loop never runs and 0 is returned.
            double fraction = (ab.LengthSquared > 0) ? Math.Max(0, Math.Min(1, Vector.Multiply(pNear - points[segmentI - 1], ab) / ab.LengthSquared)) : 0;

            double lenSq = (pNear - (points[segmentI - 1] + (fraction * ab))).LengthSquared;

            if (lenSq < dClosest)
            {
                dClosest = lenSq;
                traveledDistanceClosest = traveledDistance + (fraction * ab.Length);
            }

            traveledDistance += ab.Length;
        }

        return traveledDistanceClosest;
    }

    /// <summary>
    /// Serves as the per-node test when filtering ways, so nodePoints must be filled first.
    /// </summary>
    bool HasNodePoint(long nodeId)
    {
        return nodePoints.ContainsKey(nodeId);
    }

    /// <summary>
    /// One indexed way: NodeIds holds all its nodes, including those outside the box, while Edges
    /// holds only pairs of consecutive in-box nodes as screen points.
    /// </summary>
    private sealed class RoadSegment
    {
        internal long Id;

        internal bool ForwardAllowed;

        internal bool BackwardAllowed;

        internal bool HasLaneTag;

        internal int LaneCount;

        internal long[] NodeIds;

        internal readonly List<Tuple<Point, Point>> Edges = [];
    }
}
