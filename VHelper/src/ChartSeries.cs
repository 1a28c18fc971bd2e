/*
 * Turns a lookup table's volume pairs into a chart series. Create sorts the pairs by key, numbers
 * each point from one, and records the first and last X as bounds along with the point count. The
 * points are stored privately and reached through GetDataPoints and SetDataPoints. SetDataPoints
 * does not recompute the bounds or the count.
 */
using System.Collections.Generic;
using System.Linq;

public sealed partial class ChartSeries
{
    private IReadOnlyList<PointRecord> _dataPoints;

    public ChartSeries()
    {
    }

    public int Number { get; set; }

    public int ID { get; set; }

    public string Name { get; set; }

    public double? LowerBound { get; set; }

    public double? UpperBound { get; set; }

    public int DataPointCount { get; set; }

    public IReadOnlyList<PointRecord> GetDataPoints()
    {
        return _dataPoints;
    }

    public void SetDataPoints(IReadOnlyList<PointRecord> dataPoints)
    {
        _dataPoints = dataPoints;
    }

    public static ChartSeries Create(int number, LookupTable table, int rank)
    {
        // Sorting before numbering makes Number follow ascending X: keys 5, 2, 9 give points (1,
        // 2), (2, 5) and (3, 9).
        List<PointRecord> points = table.Volumes()
            .OrderBy(pair => pair.Key)
            .Select((pair, index) => ToPointRecord(pair, index, rank))
            .ToList();

        // On an empty table both bounds stay null and the count is zero; otherwise the sort makes
        // them the smallest and largest keys.
        var series = new ChartSeries
        {
            Number = number,
            ID = table.ID,
            Name = table.Name,
            LowerBound = points.Count != 0 ? points.First().X : null,
            UpperBound = points.Count != 0 ? points.Last().X : null,
            DataPointCount = points.Count
        };
        series.SetDataPoints(points);
        return series;
    }

    /// <summary>
    /// One point per distribution entry, numbered from one in key order, as DistanceDistributionRow
    /// builds its points; the distance unit does not change the stored values.
    /// </summary>
    private static PointRecord ToPointRecord(KeyValuePair<double, double> pair, int index, int rank)
    {
        return new PointRecord { Number = index + 1, X = pair.Key, Y = pair.Value };
    }
}
