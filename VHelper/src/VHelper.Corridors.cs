/*
 * Reports on which side of an approach direction named links meet an intersection polygon. Links
 * are joined through segment ends that lie in or on the polygon, the joined links are walked from
 * the seed ids, and the edges of the reached links that end at the polygon are sorted by
 * cross-product sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

internal static partial class ApproachSectorFinder
{
    public static List<int> SelectSectorIndices(Intersection a, IEnumerable<LinkModel> b, ISet<long> d, Vector e)
    {
        // Fewer than three points give no polygon, and a zero direction cannot be normalized.
        if (a?.Points == null || a.Points.Count < 3 || e.LengthSquared < 1e-12) return new List<int>();
        e.Normalize();
        // Non-positive ids are dropped, and for duplicate ids the first link wins.
        Dictionary<long, LinkModel> c = b.Where((LinkModel f) => f.ID > 0).GroupBy((LinkModel f) => f.ID).ToDictionary((IGrouping<long, LinkModel> f) => f.Key, (IGrouping<long, LinkModel> f) => f.First());
        Dictionary<long, List<long>> g = c.Keys.ToDictionary((long f) => f, (long _) => new List<long>());
        foreach (SegmentProfile k in c.Values.OfType<SegmentProfile>())
        {
            AddEdge(g, k.ID, k.StartTick(), IsOnPolygonBoundary(k.GetPolyline().First(), a.Points));
            AddEdge(g, k.ID, k.EndTick(), IsOnPolygonBoundary(k.GetPolyline().Last(), a.Points));
        }
        HashSet<long> l = new HashSet<long>(c.Keys.Where(d.Contains)); Queue<long> h = new Queue<long>(l);
        while (h.Count > 0) foreach (long n in g[h.Dequeue()]) if (l.Add(n)) h.Enqueue(n);
        HashSet<int> o = new HashSet<int>();
        foreach (long pt in l.Where(p => !string.IsNullOrWhiteSpace(c[p]?.Name)))
        {
            foreach (Vector v in GetEdgeVectors(a, c[pt]))
            {
                double z = Vector.CrossProduct(e, v) / v.Length;
                // z is divided by the length of v, so it is the sine of the angle: e=(1,0) and
                // v=(0,2) give z=1 and side +1, while near-parallel edges stay under 0.35
                // whatever their length.
                if (Math.Abs(z) > 0.35) o.Add(Math.Sign(z));
            }
        }
        return o.OrderBy(p => p).ToList();
    }
    private static void AddEdge(Dictionary<long, List<long>> a, long b, long d, bool e)
    {
        // An edge is added in both directions, and only toward an id that is a key in the graph.
        if (e && a.ContainsKey(d)) { a[b].Add(d); a[d].Add(b); }
    }
    private static bool IsOnPolygonBoundary(Point a, IList<Point> b)
    {
        if (RoadGeometry.IsPointInPolygon(a, b.ToList())) return true;
        for (int d = 0; d < b.Count; d++)
        {
            Point i = b[d], x = b[(d + 1) % b.Count]; Vector n = x - i;
            if (n.LengthSquared < 1e-12) continue;
            double j = Vector.Multiply(a - i, n) / n.LengthSquared;
            if (j >= 0 && j <= 1 && (a - (i + n * j)).Length < 1e-06) return true;
        }
        return false;
    }
    internal static IEnumerable<Vector> GetEdgeVectors(Intersection a, LinkModel b)
    {
        List<Point> c = b.GetPolyline().ToList();
        for (int d = 1; d < c.Count; d++)
        {
            Vector v = c[d] - c[d - 1];
            if (v.LengthSquared > 1e-12 && IsOnPolygonBoundary(c[d], a.Points)) yield return v;
        }
    }
}
