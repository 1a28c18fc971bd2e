/*
 * Works out on which side of a direction the road geometry around a node lies, returning the
 * distinct signs -1 and/or +1 in ascending order. Non-cross-link connectors are linked into an
 * undirected graph wherever a segment end falls inside or on the node outline. A breadth-first
 * search from the seed IDs collects the connected ones, and each of their edge vectors counts when
 * its cross product with the direction exceeds 0.35, about 20 degrees off parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

public static class BoundaryGeometry
{
    public static System.Collections.Generic.List<int> ComputeBoundaryDirections(NodeTurnData node, System.Collections.Generic.IEnumerable<LinkConnector> connectors, System.Collections.Generic.ISet<long> seedIds, System.Windows.Vector direction)
    {
        System.Collections.Generic.HashSet<int> signs = new System.Collections.Generic.HashSet<int>();
        // Fewer than three points form no polygon, and a near-zero direction cannot be normalized,
        // so both give an empty list.
        if (node?.GetPoints() == null || node.GetPoints().Count < 3 || direction.LengthSquared < 1e-12)
        {
            return signs.ToList();
        }

        direction.Normalize();
        // Grouping keeps the first connector for each ID, so duplicates add no extra graph nodes
        // or vectors.
        var byId = connectors.Where(c => !c.CrossLink).GroupBy(
            c => c.ID).ToDictionary(
            g => g.Key,
            g => g.First());
        // Every kept ID starts with an empty list, so the lookup during the search never misses;
        // seeds are filtered to kept IDs for the same reason.
        var adjacency = byId.Keys.ToDictionary(
            id => id,
            id => new List<long>());
        foreach (var segment in byId.Values.OfType<RoadSegment>())
        {
            // Each end of the segment links to a different neighbour ID, and only when that end
            // lies inside or on the node outline.
            Connect(adjacency, segment.ID,
                segment.GetLinkId(),
                IsInsideOrOnBoundary(segment.uoi().First(), node.GetPoints()));
            Connect(adjacency, segment.ID, segment.GetSourceId(),
                IsInsideOrOnBoundary(segment.uoi().Last(), node.GetPoints()));
        }

        var reached = new HashSet<long>(byId.Keys.Where(seedIds.Contains));
        var queue = new Queue<long>(reached);
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            foreach (var neighbor in adjacency[current])
            {
                // Add returns false for IDs already seen, so each connector is queued once even
                // though links are stored both ways.
                if (reached.Add(neighbor))
                {
                    queue.Enqueue(neighbor);
                }
            }
        }

        foreach (var id in reached.Where(byId.ContainsKey))
        {
            foreach (var edgeVector in EnumerateEdgeVectors(node, byId[id]))
            {
                // A zero-length vector is left as is; its cross product is zero and fails the
                // threshold.
                var unit = edgeVector.LengthSquared < 1e-12 ? edgeVector : edgeVector / edgeVector.Length;
                var cross = Vector.CrossProduct(direction, unit);
                if (Math.Abs(cross) > 0.35)
                {
                    signs.Add(Math.Sign(cross));
                }
            }
        }

        return signs.OrderBy(
            i => i).ToList();
    }

    private static void Connect(System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<long>> adjacency, long fromId, long toId, bool touches)
    {
        if (!touches || !adjacency.ContainsKey(toId))
        {
            return;
        }

        adjacency[fromId].Add(toId);
        adjacency[toId].Add(fromId);
    }

    private static bool IsInsideOrOnBoundary(Point p, IList<Point> polygon)
    {
        if (GeometryHelper.IsPointInPolygon(p, polygon.ToList()))
        {
            return true;
        }

        for (var index = 0; index < polygon.Count; index++)
        {
            var start = polygon[index];
            var end = polygon[(index + 1) % polygon.Count];
            var edge = end - start;
            if (edge.LengthSquared < 1e-12)
            {
                continue;
            }

            // t is the projection of p onto the edge as a fraction of its length; for an edge from
            // (0,0) to (10,0) and p at (4,0), t is 0.4 and the foot is p itself.
            var t = Vector.Multiply(p - start, edge) / edge.LengthSquared;
            if (t >= 0 && t <= 1 && (p - (start + edge * t)).Length < 1e-6)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A cross link yields its start-to-end vector only when the chosen lane's middle lies inside
    /// the node; a road segment yields two vectors, one per point sequence.
    /// </summary>
    internal static System.Collections.Generic.IEnumerable<Vector> EnumerateEdgeVectors(NodeTurnData node, LinkConnector connector)
    {
        if (node?.GetPoints() is null || connector is null)
        {
            yield break;
        }

        if (connector.CrossLink)
        {
            if (GeometryHelper.sdbtx(connector.Link, node.GetPoints()) == null)
            {
                yield break;
            }

            var lane = connector.FromLane == null ? connector.Link.Lanes.First() : connector.FromLane;
            var middle = connector.Link.GetMiddle(lane.INDEX);
            if (!double.IsNaN(middle.X) && GeometryHelper.IsPointInPolygon(middle, node.GetPoints().ToList()))
            {
                yield return Vector.Subtract(connector.Link.Position.Last(), connector.Link.Position.First());
            }

            yield break;
        }

        if (!(connector is RoadSegment segment))
        {
            yield break;
        }

        yield return Vector.Subtract(segment.uoi().Last(), segment.uoi().First());
        yield return Vector.Subtract(segment.ToPoints.Last(), segment.ToPoints.First());
    }
}
