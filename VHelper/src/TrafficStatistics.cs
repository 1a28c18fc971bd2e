/*
 * Small calculations over network links and measured values: whether any link connector qualifies,
 * whether a span splits into whole 3600 steps, a link's default capacity per step, a two-value fit
 * statistic, and a three-way speed count. HourlyValues walks the span in the same 3600 steps that
 * IsWholeHours tests for.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class TrafficStatistics
{

    internal static bool HasAnyLinkConnector(VHelper.VISSIMNetwork network)
    {
        // True when at least one entry in LinkConnectorsDict holds count data (the hourly map
        // HourlyValues reads). An empty dictionary gives false.
        return network.LinkConnectorsDict.Values.Any((LinkModel link) => link.GetMapItems().Count > 0);
    }

    internal static bool IsWholeHours(int start, int end)
    {
        // Example: start 0 and end 7200 leave remainder 0, so the result is true; end 5400 leaves
        // 1800, so it is false. A negative span that is a multiple of 3600 also returns true.
        return (end - start) % 3600 == 0;
    }

    /// <summary>
    /// Reads one default capacity per 3600 step, from start up to but not including end, using the
    /// step value as the map key. Start 0 and end 7200 read keys 0 and 3600. A missing key or a
    /// null capacity makes the whole result null, never a partial list. End &lt;= start gives an
    /// empty list.
    /// </summary>
    internal static List<double> HourlyValues(LinkModel link, int start, int end)
    {
        List<double> list = new List<double>();
        for (int i = start; i < end; i += 3600)
        {
            bool flag = !link.GetMapItems().TryGetValue(i, out CapacityByVehicleType capacity) || !((capacity != null) ? capacity.GetDefaultCapacity() : null).HasValue;
            if (flag)
            {
                return null;
            }
            list.Add(capacity.GetDefaultCapacity().Value);
        }
        return list;
    }

    internal static double SymmetricDivergence(double first, double second)
    {
        // The formula has the form of the GEH statistic, sqrt(2(a-b)^2/(a+b)): 100 and 80 give
        // sqrt(800/180) ≈ 2.11. A zero or negative sum returns 0, so the code never divides by
        // zero or takes the root of a negative.
        double sum = first + second;
        return sum <= 0.0 ? 0.0 : Math.Sqrt(2.0 * (first - second) * (first - second) / sum);
    }

    /// <summary>
    /// Splits values into three groups: below 5, from 5 up to but not including 10, and 10 or more.
    /// Values 3, 7 and 12 give (1, 1, 1). NaN fails both comparisons and is counted as high.
    /// </summary>
    internal static ValueTuple<int, int, int> CountSpeedBuckets(IEnumerable<double> values)
    {
        int lowCount = 0;
        int middleCount = 0;
        int highCount = 0;
        foreach (double value in values)
        {
            bool flag = value < 5.0;
            if (flag)
            {
                lowCount++;
            }
            else
            {
                bool flag2 = value < 10.0;
                if (flag2)
                {
                    middleCount++;
                }
                else
                {
                    highCount++;
                }
            }
        }
        return new ValueTuple<int, int, int>(lowCount, middleCount, highCount);
    }
}
