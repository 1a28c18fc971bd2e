/*
 * How a link's shape points moved when the network file was rewritten: the file's old points paired
 * with the points each one became. Also measures the running length along a list of points.
 */
using System.Collections.Generic;
using System.Windows;

internal sealed class ConflictResult
{
    private readonly List<Point> oldPoints;
    private readonly List<Point> newPoints;

    public ConflictResult(List<Point> oldPoints, List<Point> newPoints)
    {
        this.oldPoints = oldPoints;
        this.newPoints = newPoints;
    }

    /// <summary>
    /// The distance from the first point to each point in turn: 0 for the first, the full length for
    /// the last. For (0,0), (3,4), (3,10) this gives 0, 5, 11.
    /// </summary>
    public static List<double> GetCumulativeLengths(IList<Point> points)
    {
        var lengths = new List<double>(points.Count);
        double total = 0.0;
        for (int i = 0; i < points.Count; i++)
        {
            if (i > 0)
            {
                total += (points[i] - points[i - 1]).Length;
            }
            lengths.Add(total);
        }
        return lengths;
    }
}
