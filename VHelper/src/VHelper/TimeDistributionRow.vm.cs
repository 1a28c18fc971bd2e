/*
 * Turns a distribution's statistics and values into one display row with numbered data points.
 * FromDistribution is the only builder here: it sorts the points by x value, numbers them, and
 * takes the bounds and count from that sorted list.
 */
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
    /// <summary>
    /// One time distribution: used-by count, usage, number, ID, name, type, mean, standard
    /// deviation, lower/upper bound, and its individual data-point rows.
    /// </summary>
    public sealed class TimeDistributionRow : UsageRowBase
    {
        /// <summary>
        /// FromDistribution never sets UsedBy or Usage, so it leaves them at 0 and null.
        /// </summary>
        public int UsedBy { get; set; }
        public string Usage { get; set; }
        public int Number { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public double Mean { get; set; }
        public double StdDev { get; set; }
        public double? LowerBound { get; set; }
        public double? UpperBound { get; set; }
        public int DataPointCount { get; set; }
        public IReadOnlyList<DistributionDataPointRow> DataPoints { get; set; }

        public static TimeDistributionRow FromDistribution(int number, DistributionStatistics distribution)
        {
            // Points are sorted by key before numbering, so Number is the 1-based rank of X, not
            // the original order; keys 30, 10, 20 become Numbers 1, 2, 3 with X 10, 20, 30.
            var points = distribution.GetValues()
                .OrderBy(kv => kv.Key)
                .Select((kv, idx) => new DistributionDataPointRow { Number = idx + 1, X = kv.Key, FX = kv.Value })
                .ToList();
            // The bounds are the smallest and largest X of the sorted points, both equal with one
            // point and both null when the distribution has no values.
            return new TimeDistributionRow
            {
                Number = number,
                ID = distribution.ID,
                Name = distribution.Name,
                Type = distribution.Type,
                Mean = distribution.Mean,
                StdDev = distribution.StdDev,
                LowerBound = points.Count > 0 ? points.First().X : null,
                UpperBound = points.Count > 0 ? points.Last().X : null,
                DataPointCount = points.Count,
                DataPoints = points,
            };
        }
    }
}
