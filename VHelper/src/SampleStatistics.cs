/*
 * Builds a snapshot summary of a TimeDistribution. Create copies the curve's identity and its mean
 * and standard deviation, turns its key-value pairs into point records sorted by key, and takes
 * the range and count from that sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class SampleStatistics
{
    public int Number { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public string Type { get; set; }
    public double Mean { get; set; }
    public double StdDev { get; set; }
    public double? LowerBound { get; set; }
    public double? UpperBound { get; set; }
    public int DataPointCount { get; set; }

    private IReadOnlyList<PointRecord> _distributionPoints;

    public IReadOnlyList<PointRecord> GetPoints()
    {
        return this._distributionPoints;
    }

    public void SetPoints(IReadOnlyList<PointRecord> value)
    {
        this._distributionPoints = value;
    }

    public static SampleStatistics Create(int index, TimeDistribution curve)
    {
        // Sorting ascending by key makes First and Last the smallest and largest X, so keys {5, 1,
        // 3} give LowerBound 1, UpperBound 5 and DataPointCount 3.
        var distributionPoints = curve.GetValues()
            .OrderBy(static p => p.Key)
            .Select((p, i) => new PointRecord { X = p.Key, Y = p.Value })
            .ToList();
        var dist = new SampleStatistics
        {
            Number = index,
            ID = curve.ID,
            Name = curve.Name,
            Type = curve.Type,
            Mean = curve.Mean,
            StdDev = curve.StdDev,
            LowerBound = distributionPoints.Count != 0 ? distributionPoints.First().X : null,
            UpperBound = distributionPoints.Count != 0 ? distributionPoints.Last().X : null,
            DataPointCount = distributionPoints.Count
        };
        // Stores the same sorted list that the bounds and count were taken from.
        dist.SetPoints(distributionPoints);
        return dist;
    }
}
