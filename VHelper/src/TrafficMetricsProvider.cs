/*
 * Gives density, volume and speed for a link segment in one time period from lane result records.
 * On first use for a link, GetLaneData loads that link's samples for the chosen start time once
 * and caches them. GetMetricValue returns a single lane's sample, or for lane IDs of zero or less,
 * a cached total over all lanes at that segment start.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class TrafficMetricsProvider
{
    /// <summary>
    /// When null, each link's own network results are read instead.
    /// </summary>
    private readonly LaneRecordCache laneCache;
    private readonly int periodStart;
    /// <summary>
    /// Cache for each link, filled on first access and never refreshed, so later changes to the
    /// source are not seen.
    /// </summary>
    private readonly Dictionary<LinkModel, LinkLaneData> linkData = new Dictionary<LinkModel, LinkLaneData>();

    public TrafficMetricsProvider(int periodStart, LaneRecordCache laneCache = null)
    {
        this.periodStart = periodStart;
        this.laneCache = laneCache;
    }

    public int GetPeriodStart() => periodStart;

    public bool HasLaneOne(LinkModel link) => GetLaneData(link).hasLaneOne;

    public bool HasTrackedLanes(LinkModel link) => GetLaneData(link).hasLaneOne || GetLaneData(link).hasLaneZero;

    /// <summary>
    /// An exact lane and segment sample wins. A missing positive lane gives NaN, and lane IDs of
    /// zero or less fall back to the all-lane aggregate.
    /// </summary>
    public double GetMetricValue(LinkModel link, int segmentStart, int laneId, EvalMetric metric)
    {
        var data = GetLaneData(link);
        if (data.samplesByKey.TryGetValue(BuildKey(laneId, segmentStart), out var sample))
            return GetSampleValue(sample, metric);
        if (laneId > 0)
            return double.NaN;
        // This key lives in its own cache, apart from the lane sample keys, so the metric can take
        // the high half without clashing.
        var key = BuildKey((int)metric, segmentStart);
        if (!data.aggregateCache.TryGetValue(key, out var value))
            data.aggregateCache[key] = value = Aggregate(data, segmentStart, metric);
        return value;
    }

    /// <summary>
    /// Density and volume are summed over all samples at the segment start; speed is averaged. A
    /// segment start with no samples gives NaN.
    /// </summary>
    private static double Aggregate(LinkLaneData data, int segmentStart, EvalMetric metric)
    {
        if (!data.samplesByDistance.TryGetValue(segmentStart, out var samples))
            return double.NaN;
        switch (metric)
        {
            case EvalMetric.Density:
                return samples.Sum(sample => sample.Density);
            case EvalMetric.Volume:
                return samples.Sum(sample => sample.Volume);
            case EvalMetric.Speed:
                var withSpeed = samples.Where(sample => sample.Speed.HasValue).ToList();
                // Volume-weighted harmonic mean: total volume over the sum of volume/speed. E.g.
                // 600 at 60 and 300 at 30 give 900 / 20 = 45.
                var weight = samples.Sum(sample => sample.Speed.HasValue && sample.Speed.Value > 0 ? sample.Volume / sample.Speed.Value : 0d);
                var weighted = samples.Sum(sample => sample.Speed.HasValue ? sample.Volume : 0d);
                if (weight > 0)
                    return samples.Sum(sample => sample.Speed.HasValue && sample.Speed.Value > 0 ? sample.Volume : 0d) / weight;
                // When no sample has a positive speed, a volume-weighted arithmetic mean of the
                // speeds is used instead.
                if (weighted > 0 && withSpeed.Count > 0)
                    return withSpeed.Sum(sample => sample.Speed.Value * sample.Volume) / weighted;
                // Last fallback: the plain mean of the speeds that are set, or NaN when none is.
                return samples.Select(sample => sample.Speed).Average().GetValueOrDefault(double.NaN);
        }
        return 0d;
    }

    private static double GetSampleValue(LaneSampleRecord sample, EvalMetric metric)
    {
        switch (metric)
        {
            case EvalMetric.Density:
                return sample.Density;
            case EvalMetric.Speed:
                return sample.Speed.GetValueOrDefault(double.NaN);
            case EvalMetric.Volume:
                return sample.Volume;
            default:
                return 0d;
        }
    }

    /// <summary>
    /// Packs two ints into one long, with low kept unsigned in the bottom 32 bits. E.g. (1, 50)
    /// gives 4294967346.
    /// </summary>
    private static long BuildKey(int high, int low) => (long)high << 32 | (uint)low;

    private LinkLaneData GetLaneData(LinkModel link)
    {
        if (!linkData.TryGetValue(link, out var data))
        {
            data = new LinkLaneData();
            var source = laneCache ?? link.GetNetwork()?.Results.Links;
            // A missing source still caches empty data, so every lookup for that link gives NaN or
            // false.
            foreach (var sample in source == null ? Enumerable.Empty<LaneSampleRecord>() : source.GetLanes(link.ID).Values)
            {
                // Only records from the provider's period start are kept.
                if (sample.StartTime != GetPeriodStart())
                    continue;
                // A duplicate lane and segment overwrites the lookup entry but is still added to
                // the segment list used for totals.
                data.samplesByKey[BuildKey(sample.LaneID, sample.SegStartDistance)] = sample;
                if (!data.samplesByDistance.TryGetValue(sample.SegStartDistance, out var list))
                    data.samplesByDistance.Add(sample.SegStartDistance, list = new List<LaneSampleRecord>());
                list.Add(sample);
                data.hasLaneOne |= sample.LaneID == 1;
                data.hasLaneZero |= sample.LaneID == 0;
            }
            linkData.Add(link, data);
        }
        return data;
    }

    private sealed class LinkLaneData
    {
        public bool hasLaneOne;
        public bool hasLaneZero;
        public readonly Dictionary<long, LaneSampleRecord> samplesByKey = new Dictionary<long, LaneSampleRecord>();
        public readonly Dictionary<int, List<LaneSampleRecord>> samplesByDistance = new Dictionary<int, List<LaneSampleRecord>>();
        public readonly Dictionary<long, double> aggregateCache = new Dictionary<long, double>();
    }
}
