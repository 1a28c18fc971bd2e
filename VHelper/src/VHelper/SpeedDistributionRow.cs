/*
 * Turns one speed distribution into a display row: its samples are sorted by key, converted with
 * the given speed unit, and summarized by their count and by the X of the first and last points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace VHelper
{
    public sealed class SpeedDistributionRow : UsageRowBase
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

        public static SpeedDistributionRow FromDistribution(int number, SpeedProfile distribution, int speedUnit)
        {
            // Because of the key ordering, the first and last converted points give the bounds;
            // for example, keys 40, 20 and 60 put the point for 20 first and the point for 60
            // last.
            var dataPoints = distribution.GetSamples()
                .OrderBy(point => point.Key)
                .Select(point => DistributionDataPointRow.From(point, speedUnit))
                .ToList();

            return new SpeedDistributionRow
            {
                Number = number,
                ID = distribution.ID,
                Name = distribution.Name,
                LowerBound = dataPoints.Count == 0 ? null : dataPoints.First().X,
                UpperBound = dataPoints.Count == 0 ? null : dataPoints.Last().X,
                DataPointCount = dataPoints.Count,
                DataPoints = dataPoints
            };
        }
    }
}
