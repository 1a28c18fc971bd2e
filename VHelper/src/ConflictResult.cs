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
    /// <summary>True when no point moved.</summary>
    public bool IsUnchanged()
    {
        if (oldPoints.Count != newPoints.Count)
            return false;
        for (int i = 0; i < oldPoints.Count; i++)
        {
            if (oldPoints[i] != newPoints[i])
                return false;
        }
        return true;
    }

    /// <summary>
    /// Carries a distance along the old points onto the new ones: the same share of the same
    /// segment. Distances past either end keep their offset from that end.
    /// </summary>
    public double MapPosition(double position)
    {
        List<double> before = GetCumulativeLengths(oldPoints);
        List<double> after = GetCumulativeLengths(newPoints);
        int count = System.Math.Min(before.Count, after.Count);
        if (count < 2)
            return position;
        if (position <= 0)
            return position;
        for (int i = 1; i < count; i++)
        {
            if (position <= before[i])
            {
                double length = before[i] - before[i - 1];
                double share = length > 0 ? (position - before[i - 1]) / length : 0;
                return after[i - 1] + share * (after[i] - after[i - 1]);
            }
        }
        return after[count - 1] + (position - before[count - 1]);
    }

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
