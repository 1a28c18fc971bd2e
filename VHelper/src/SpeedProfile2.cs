/*
 * Reads per-lane link results into two per-interval tables indexed by segment position: an
 * overlap-weighted mean of summed Measure values, and a weighted average speed. Both tables can
 * also be supplied ready-made through FromDictionaries. Later queries pick the latest interval at
 * or before a time. ComputeWeightedLength then sums the lane-miles of segments whose average is
 * below the model's slow-speed threshold, each scaled by the model's ExcessPace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed class SpeedProfile2
{
    private readonly IList<FreewaySegment> segments;
    private int validCount;
    /// <summary>
    /// Keyed by TimeInterval, each array holding the weighted average speed per segment, with null
    /// where a segment had no usable rows.
    /// </summary>
    private readonly Dictionary<int, double?[]> averages = new Dictionary<int, double?[]>();
    /// <summary>
    /// Same keys and layout as averages, but the values are densitySum divided by the overlap
    /// length.
    /// </summary>
    private readonly Dictionary<int, double?[]> speeds = new Dictionary<int, double?[]>();
    /// <summary>
    /// Interval keys in ascending order. The lookup methods below rely on this order when they take
    /// the last match.
    /// </summary>
    private List<int> selectedIds = new List<int>();

    private SpeedProfile2(IList<FreewaySegment> segments)
    {
        this.segments = segments;
    }

    internal List<int> GetSelectedIds()
    {
        return selectedIds;
    }

    private void SetSelectedIds(List<int> ids)
    {
        selectedIds = ids;
    }

    internal int GetValidCount()
    {
        return validCount;
    }

    private void SetValidCount(int count)
    {
        validCount = count;
    }

    internal int SegmentCount => segments.Count;

    internal double?[] GetAverages(int timeMask)
    {
        return averages.TryGetValue(timeMask, out var values) ? values : null;
    }

    internal double?[] GetSpeeds(int timeMask)
    {
        return speeds.TryGetValue(timeMask, out var values) ? values : null;
    }

    internal static SpeedProfile2 Create(VISSIMNetwork vissimNetwork, IList<FreewaySegment> segments)
    {
        return CreateFromResults(vissimNetwork, segments, null);
    }

    internal static SpeedProfile2 CreateFromResults(
        VISSIMNetwork vissimNetwork,
        IList<FreewaySegment> segments,
        NetworkData simResults)
    {
        // Explicit simResults take precedence over the network's own results. Any missing input
        // returns null instead of an empty profile.
        var linkResult = (simResults ?? vissimNetwork?.Results)?.Links;
        if (vissimNetwork == null || linkResult == null || segments == null || segments.Count == 0)
        {
            return null;
        }

        var shortDistanceIsFeet = vissimNetwork.ShortDistanceUnit == 1;
        var speedIsMph = vissimNetwork.SpeedUnit == 1;
        var profile = new SpeedProfile2(segments);

        for (var runIndex = 0; runIndex < segments.Count; runIndex++)
        {
            var run = segments[runIndex];
            if (run == null)
            {
                continue;
            }

            // Segments with a null entry or no lane rows still keep their position, leaving null
            // slots in every array.
            var resultRecords = linkResult.GetLanes(run.LinkID);
            if (resultRecords == null || resultRecords.Count == 0)
            {
                continue;
            }

            var startMiles = Math.Max(0, run.LinkEntryDistance);
            var endMiles = run.LinkExitDistance;
            var hasData = false;
            foreach (var intervalGroup in resultRecords.Values
                         .Where(row => !IsAggregate(row) && row.StartTime >= 0)
                         .GroupBy(row => row.StartTime))
            {
                // If any row carries a run number of 0 or more, only those rows are used.
                // Otherwise all rows of the interval are taken.
                var intervalRows = intervalGroup.Any(row => SimulationRun(row) >= 0)
                    ? intervalGroup.Where(row => SimulationRun(row) >= 0).ToList()
                    : intervalGroup.ToList();
                double weightedDistance = 0;
                double densitySum = 0;
                double weightedDensitySum = 0;
                double densitySpeedSum = 0;
                double weightedVolumeSum = 0;
                double volumeSpeedSum = 0;
                double speedSum = 0;
                int speedCount = 0;

                foreach (var rowGroup in intervalRows.GroupBy(row => row.SegStartDistance))
                {
                    // When ShortDistanceUnit is 1, position and length are scaled by 0.3048 before
                    // being compared with the entry and exit distances. The longest Length among
                    // rows at a position stands for that stretch.
                    var position = rowGroup.Key * (shortDistanceIsFeet ? 0.3048 : 1.0);
                    var length = rowGroup.Max(row => row.SegLength) * (shortDistanceIsFeet ? 0.3048 : 1.0);
                    // Overlap is the shared length of the row stretch and the segment. Stretches
                    // that miss the segment or only touch it are skipped.
                    var overlap = Math.Min(endMiles, position + length) - Math.Max(startMiles, position);
                    if (overlap <= 0)
                    {
                        continue;
                    }

                    weightedDistance += overlap;
                    densitySum += overlap * rowGroup.Sum(row => row.Density);
                    foreach (var row in rowGroup.Where(row => row.Speed.HasValue))
                    {
                        // When SpeedUnit is not 1, speeds are divided by 1.609344 so that they are
                        // in the same unit that SlowSpeedMph is compared against.
                        var speed = speedIsMph ? row.Speed.Value : row.Speed.Value / 1.609344;
                        var density = Math.Max(0, row.Density);
                        var volume = Math.Max(0, row.Volume);

                        weightedDensitySum += overlap * density;
                        densitySpeedSum += overlap * density * speed;
                        weightedVolumeSum += overlap * volume;
                        volumeSpeedSum += overlap * volume * speed;
                        speedSum += speed;
                        speedCount++;
                    }
                }

                if (weightedDistance <= 0)
                {
                    continue;
                }

                hasData = true;
                profile.GetOrCreateValues(profile.speeds, intervalGroup.Key)[runIndex] = densitySum / weightedDistance;
                var values = profile.GetOrCreateValues(profile.averages, intervalGroup.Key);
                // This tries density-weighted speed first, then volume-weighted speed, then the
                // plain mean, and finally null. For example, with overlap 100, density 20 at speed
                // 50 and density 10 at speed 20 give (100000 + 20000) / 3000 = 40.
                values[runIndex] = weightedDensitySum > 0
                    ? densitySpeedSum / weightedDensitySum
                    : weightedVolumeSum > 0
                        ? volumeSpeedSum / weightedVolumeSum
                        : speedCount > 0
                            ? speedSum / speedCount
                            : null;
            }

            // A segment counts as valid once any of its intervals had positive overlap.
            if (hasData)
            {
                profile.SetValidCount(profile.GetValidCount() + 1);
            }
        }

        if (profile.GetValidCount() == 0)
        {
            return null;
        }

        profile.SetSelectedIds(profile.speeds.Keys.OrderBy(key => key).ToList());
        return profile;
    }

    /// <summary>
    /// Rows whose run is not a run number (the average, deviation, minimum or maximum over the
    /// runs) are aggregates.
    /// </summary>
    private static bool IsAggregate(LaneSampleRecord row)
    {
        return SimulationRun(row) < 0;
    }

    /// <summary>
    /// The run number of the row, or -1 when its run is not a number.
    /// </summary>
    private static int SimulationRun(LaneSampleRecord row)
    {
        return int.TryParse(row.SimRun, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int run) ? run : -1;
    }

    internal static SpeedProfile2 FromDictionaries(
        IList<FreewaySegment> segments,
        IDictionary<int, double?[]> densityByTimeMask,
        IDictionary<int, double?[]> speedByTimeMask)
    {
        if (segments == null)
        {
            throw new ArgumentNullException(nameof(segments));
        }

        var profile = new SpeedProfile2(segments);
        // A null dictionary is treated as empty. The arrays are stored as given, so later changes
        // by the caller show through.
        foreach (var pair in densityByTimeMask ?? new Dictionary<int, double?[]>())
        {
            profile.speeds[pair.Key] = pair.Value;
        }

        foreach (var pair in speedByTimeMask ?? new Dictionary<int, double?[]>())
        {
            profile.averages[pair.Key] = pair.Value;
        }

        profile.SetSelectedIds(profile.averages.Keys.Union(profile.speeds.Keys).OrderBy(key => key).ToList());
        // Counts segment positions that have a value in at least one speeds array. Arrays shorter
        // than the segment list do not count for the missing positions.
        profile.SetValidCount(Enumerable.Range(0, segments.Count)
            .Count(index => profile.speeds.Values.Any(values => values != null && index < values.Length && values[index].HasValue)));
        return profile;
    }

    private double?[] GetOrCreateValues(Dictionary<int, double?[]> values, int timeMask)
    {
        if (!values.TryGetValue(timeMask, out var current))
        {
            // New arrays are sized to the segment count and start as all nulls.
            values.Add(timeMask, current = new double?[segments.Count]);
        }

        return current;
    }

    internal List<int> GetIdsAfter(int timeMask)
    {
        // Returns every selected key at or before timeMask, in ascending order.
        return GetSelectedIds().Where(time => time <= timeMask).ToList();
    }

    internal double?[] GetMergedSpeeds(int timeMask)
    {
        // Only the last matching interval's array is returned, copied element by element, with
        // null past its end; null when that interval has no speeds array. Earlier intervals are
        // not combined with it.
        var rows = GetSelectedIds().Where(time => time <= timeMask).Select(GetSpeeds).ToList();
        return rows.Count == 0 || rows.Last() == null
            ? null
            : Enumerable.Range(0, segments.Count)
                .Select(index => index < rows.Last().Length ? rows.Last()[index] : null)
                .ToArray();
    }

    internal int? FindLatestId(int timeMask)
    {
        // The latest selected key at or before timeMask wins: with keys {0, 3600, 9000}, timeMask
        // 7200 returns 3600. Every averages key is a selected key, so an exact key is returned.
        var timeMasks = GetSelectedIds().Where(time => time <= timeMask).ToList();
        return timeMasks.Count <= 0 ? null : timeMasks[timeMasks.Count - 1];
    }

    internal double? ComputeWeightedLength(int timeMask, QueueModel model)
    {
        model = model ?? QueueModel.Default;
        var values = FindLatestId(timeMask) is int period ? GetAverages(period) : null;
        if (values == null)
        {
            return null;
        }

        var total = 0.0;
        for (var index = 0; index < segments.Count; index++)
        {
            if (index >= values.Length || !values[index].HasValue || values[index].Value >= model.SlowSpeedMph())
            {
                continue;
            }

            var segment = segments[index];
            // Positions are multiplied by 1/1609.344 to get miles and by at least one lane. A
            // segment from 0 to 1609.344 with 3 lanes therefore gives 3 lane-miles.
            var miles = (segment.EndPosition - segment.StartPosition) * 0.0006213712121212121 * Math.Max(1, segment.NumLanes);
            total += miles * model.ExcessPace(values[index].Value);
        }

        return total;
    }
}
