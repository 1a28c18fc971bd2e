/*
 * Builds a grid row from a distribution. Its points are sorted by their X key and numbered from
 * one, and the row takes its bounds from the first and last point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
    public sealed class DistributionDataPointRow
    {
        public int Number { get; set; }
        public double X { get; set; }
        public double FX { get; set; }

        // One speed-distribution point: the speed key in the network's speed unit, its share as is.
        public static DistributionDataPointRow From(KeyValuePair<double, double> point, int speedUnit)
        {
            return new DistributionDataPointRow { X = UnitConverter.ToMilesIfRequested(point.Key, speedUnit), FX = point.Value };
        }
    }

    public sealed class DistanceDistributionRow : UsageRowBase
    {
        public int UsedBy { get; set; }
        public string Usage { get; set; }
        public int Number { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public double? LowerBound { get; set; }
        public double? UpperBound { get; set; }
        public int DataPointCount { get; set; }
        public IReadOnlyList<DistributionDataPointRow> DataPoints { get; set; }

        public static DistanceDistributionRow FromDistribution(int number, TimingProfile distribution, int shortDistanceUnit)
        {
            // Sorting by key makes the bounds the smallest and largest X. Points at 0, 5 and 2
            // give bounds 0 and 5 and are numbered 1 to 3 in that order.
            var points = distribution.GetValues()
                .OrderBy(item => item.Key)
                .Select((item, index) => new DistributionDataPointRow { Number = index + 1, X = item.Key, FX = item.Value })
                .ToList();
            return new DistanceDistributionRow
            {
                Number = number, ID = distribution.ID, Name = distribution.Name,
                LowerBound = points.Count == 0 ? null : points.First().X,
                UpperBound = points.Count == 0 ? null : points.Last().X,
                DataPointCount = points.Count, DataPoints = points
            };
        }
    }
}
